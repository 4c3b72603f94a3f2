/*
 * Contract for code that handles an incoming HTTP server request.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IServerRequestHandler
	{
		void HandleResponse(OnHttpRequestArgs e);
	}
}
