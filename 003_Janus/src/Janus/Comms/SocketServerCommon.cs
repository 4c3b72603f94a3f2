using Crestron.SimplSharp;
using Janus.Winterfell;

namespace Janus.Comms
{
}
