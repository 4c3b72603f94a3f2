/*
 * Carries the URL, method, headers and body of an obsolete request that
 * HTTPClientBase.SendData(Object) routes by its upper-case Method.
 */
using System;
using System.Collections.Generic;

namespace Janus.Comms
{
    class HTTPMsg
    {
        [Obsolete("Please use HTTPReq and MessageHandlerHTTP instead")]
        public HTTPMsg()
        {
            
        }

        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";

        public string Url { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public string Data { get; set; }
    }
}
