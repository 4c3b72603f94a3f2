using Janus.Timer;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.General485Comms;

namespace Janus.Comms
{
}
