using Crestron.SimplSharp;
using Janus.Timer;
using SockStatus = Crestron.SimplSharp.CrestronSockets.SocketStatus;
using SockErr = Crestron.SimplSharp.CrestronSockets.SocketErrorCodes;

namespace Janus.Comms
{
}
