/*
 * Read-only view of an HTTP response, linked to its request, with the body available as bytes or
 * text.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using System.Collections.Generic;
using Janus.Timer;

namespace Janus.Comms
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface HTTPResp
	{
		HTTPReq Request { get; }
		int StatusCode { get; }
		string StatusMessage { get; }
		Dictionary<string,string> Headers { get; }
		byte[] getBytes();
		string getBody();
	}
}
