using Crestron.SimplSharp;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.Subscription;
using Crestron.RAD.Common.Events;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.ProInterfaces.Display;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.DeviceTypes.VideoSwitcher;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.ModuleBase;
using Crestron.RAD.DeviceTypes.AudioSwitcher;
using Crestron.RAD.DeviceTypes.Switcher;
using Janus.Timer;
using Janus.Comms;
using Janus.MessageHandler;
using Janus.Components;

namespace AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP
{
}
