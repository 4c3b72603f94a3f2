using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Janus.Comms
{
    [ComVisible(true)]
    public class HTTPReq
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";

        public string Url { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public byte[] Bytes { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// COM clients need this public parameterless constructor to create instances.
        /// </summary>
        public HTTPReq()
        {
        }

        public HTTPReq(string method, string url)
            : this(method, url, null)
        {
        }

        public HTTPReq(string method, string url, Dictionary<string, string> headers)
        {
            Url = url;
            Method = method;
            Headers = headers;
        }

        /// <summary>
        /// The Bytes array stays shared with the original, so changing its contents affects both
        /// requests.
        /// </summary>
        public HTTPReq Copy()
        {
            //We need to create a deep copy of this the headers dictionary, which does have a copy constructor
                //Getting MemberwiseClone to do it automatically won't work because it'll just copy the *reference* not the dictionary object itself.
            HTTPReq output = (HTTPReq)MemberwiseClone();
            // A copy never has null headers. A null source gives an empty dictionary, so headers
            // can be added to the copy without a null check.
            if (Headers == null)
            {
                output.Headers = new Dictionary<string, string>();
            }
            else
            {
                output.Headers = new Dictionary<string, string>(Headers);
            }
            return output;
        }
    }
}
