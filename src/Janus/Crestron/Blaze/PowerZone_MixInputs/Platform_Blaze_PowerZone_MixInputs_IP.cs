/*
 * Entry point for the mix-inputs IP variant. Initialize passes the address and port to the base
 * platform with Extention_Blaze_PowerZone_MixInputs_IP as the extension type, and the explicit
 * ITcp.Port returns the port the base stored.
 */
using Crestron.SimplSharp;
using Crestron.RAD.Common.Attributes.Programming;
using PlatformSolution;
using Janus.Crestron.Blaze.PowerZone;
using Crestron.RAD.Common.Interfaces;


namespace Janus.Crestron.Blaze.PowerZone_MixInputs
{
	public class Platform_Blaze_PowerZone_MixInputs_IP : PlatformSolution.Platform,
	    global::Crestron.RAD.Common.Interfaces.ITcp, global::Crestron.RAD.Common.Interfaces.ISerial
	{	
		public Platform_Blaze_PowerZone_MixInputs_IP()
		{
		}
		
		public void Initialize(IPAddress ipAddress, int port)
		{
			base.Initialize<Extention_Blaze_PowerZone_MixInputs_IP>(ipAddress, port);
		}
		
		int global::Crestron.RAD.Common.Interfaces.ITcp.Port { get { return base.Port; } }
	}
}
