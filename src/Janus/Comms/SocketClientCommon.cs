using Crestron.SimplSharp;

namespace Janus.Comms
{
}
