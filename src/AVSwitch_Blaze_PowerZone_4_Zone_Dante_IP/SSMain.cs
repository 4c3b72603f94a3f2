#region Usings
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.DeviceTypes.Logo;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.Enums;
using Janus.Comms;
using Janus.Timer;
using Janus.MessageHandler;
#endregion

namespace AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP
{
}
