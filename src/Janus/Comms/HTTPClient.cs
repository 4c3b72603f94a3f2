/*
 * Declares contracts for an HTTP client: the client takes connection settings through write-only
 * properties, hands out request objects and dispatches each one to get a response. Requests and
 * responses expose only what callers need to set or read.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net;
using Crestron.RAD.DeviceTypes.Gateway;
using System.Collections.Generic;
using Janus.Timer;
using Timeout = Janus.Timer.PollingTimeout;

namespace Janus.Comms
{
	internal interface ICrestronClient
	{
		string UserName { set; }
		string Password { set; }
		string UserAgent { set; }
		bool KeepAlive { set; }
		string Accept { set; }
		int Timeout { set; }		
		bool TimeoutEnabled { set; }

		/// <summary>
		/// Callers get a request here, fill in its members, then pass it to Dispatch.
		/// </summary>
		ICrestronClientRequest NewRequest();
		ICrestronClientResponse Dispatch(ICrestronClientRequest request);
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface ICrestronClientRequest		
	{
		UrlParser Url { get; set; }
		string RequestType { set; }
		byte[] ContentBytes { set; }
		string ContentString { set; }
		string ContentType { set; }
		void SetHeaderValue( string key, string value);
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface ICrestronClientResponse
	{
		int Code { get; }
		string FirstHeader { get; }
		byte[] ContentBytes { get; }
		string ContentString { get; }
		/// <summary>
		/// Takes a caller-supplied dictionary to receive the headers and returns nothing.
		/// </summary>
		void GetHeaders( Dictionary<string, string> outHeaders);
	}
}
