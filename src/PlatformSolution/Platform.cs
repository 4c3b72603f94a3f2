/*
 * Initialize<T> stores the port, creates a GenericTransport and builds a PlatformProtocol over it
 * with this gateway's Id. It then installs that protocol as Protocol and has it create and pair
 * extensions of type T.
 */
using Crestron.RAD.DeviceTypes.Gateway;

using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Janus.Crestron.Blaze.PowerZone;
using ExtensionSolution;

namespace PlatformSolution
{
	public class Platform : AGateway
	{
		public Platform()
		{
		}
		
		public void Initialize<T>(IPAddress ipAddress, int port)
			where T : Extension
		{
			Port = port;
			ConnectionTransport = new GenericTransport();
			PlatformProtocol platformProtocol = new PlatformProtocol(ConnectionTransport, Id, ipAddress, (ushort) port);
			Protocol = platformProtocol;
	        platformProtocol.Initialize<T>();
		}
	}
}
