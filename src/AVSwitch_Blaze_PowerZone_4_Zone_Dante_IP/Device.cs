using Crestron.RAD.DeviceTypes.Speaker;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.Subscription;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Events;
using Crestron.RAD.DeviceTypes.Metering;
using Crestron.RAD.DeviceTypes.MediaProcessor;
using Janus.Timer;
using Janus.Components;
using Janus.Comms;

namespace AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP
{
}
