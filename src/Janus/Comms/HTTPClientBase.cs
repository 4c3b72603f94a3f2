/*
 * Runs HTTP requests for a comms interface that otherwise expects a connected stream. Each request
 * is copied, given the stored session cookie, turned into a platform request by the subclass's
 * CreateRequest, and sent. If AutomaticallyProcessDigest is on and the response carries a
 * WWW-Authenticate or XWWW-Authenticate challenge, the request is resent once with a digest
 * Authorization header. A session_id from Set-Cookie is kept in SessionId for later requests.
 * SendRequest delivers the response through onReceivedFromServer, while the Get/Post/Put/Delete
 * methods return the body as a string, and every failure goes to both error events. HTTPSClient
 * supplies CreateRequest over a Crestron HttpsClient that is rebuilt after a failed dispatch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net.Https;
using Crestron.SimplSharp.Cryptography;
using Janus.Debug;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UrlParser = Crestron.SimplSharp.Net.Http.UrlParser;
using HttpsRequestType = Crestron.SimplSharp.Net.Https.RequestType;

namespace Janus.Comms
{
    [ComVisible(true)]
    public abstract class HTTPClientBase : ExtendedCommsInterface, HttpCommsInterface
    {
        /// <summary>
        /// A single logger shared by every instance and subclass, created with this type's full
        /// name.
        /// </summary>
        protected static readonly Debug.Debug DBG = new Janus.Debug.Debug(typeof(HTTPClientBase).FullName);

        #region Events

        /// <summary>
        /// Signature of the obsolete onHttpError event. statusCode is 0 for a null response, -1 for
        /// an exception with no response, and otherwise the response's status code; content is the
        /// body, the exception text, or null.
        /// </summary>
        public delegate void HttpErrorEventHandler(int statusCode, string content);

        #endregion

        /// <summary>
        /// Set only through Initialise. Used to build digest headers and passed to CreateRequest;
        /// before Initialise it is null.
        /// </summary>
        protected string Username { get; private set; }
        protected string Password { get; private set; }
        protected string ContentType { get; private set; }
        /// <summary>
        /// Every Initialise overload sets this to true, so it is false only before Initialise or
        /// after a caller clears it. When false, challenge responses are handed back without a
        /// retry.
        /// </summary>
        public bool AutomaticallyProcessDigest { get; set; }
        
        /// <summary>
        /// Holds the session_id value from the latest Set-Cookie. While it is non-null it is added
        /// to each outgoing Cookie header; it is cleared by Initialise, ClearSessionCookie and a
        /// digest retry.
        /// </summary>
        protected string SessionId { get; set; }

        /// <summary>
        /// Placeholder handed out through responseHeaders when no real response headers are
        /// captured, as in callback mode or on failure.
        /// </summary>
        private static Dictionary<string, string> UNUSED_HEADERS = new Dictionary<string, string>();

        internal void Debug(string str)
        {
            DBG.d(str);
        }
        internal void Verbose(string str)
        {
            DBG.v(str);
        }

        internal static string LogHeaderValue(string key, string value)
        {
            if (string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
            {
                return "***";
            }
            return value;
        }

        public void Initialise(string userName, string password)
        {
            Initialise(userName, password, null);
        }

        public void Initialise(string contentType)
        {
            Initialise(null, null, contentType);
        }

        /// <summary>
        /// Resets the session as well as the credentials, so a client re-initialised with new
        /// credentials does not send the old session cookie.
        /// </summary>
        public void Initialise(string userName, string password, string contentType)
        {
            Username = userName;
            Password = password;
            ContentType = contentType;
            AutomaticallyProcessDigest = true;
            SessionId = null;
        }

        /// <summary>
        /// The next request is sent without a session cookie until a response sets a new one.
        /// </summary>
        public void ClearSessionCookie()
        {
            SessionId = null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Computes the digest response as MD5(hex(HA1):nonce:nc:cnonce:qop:hex(HA2)), with HA1 =
        /// MD5(user:realm:password) and HA2 = MD5(method:path). nc is always 00000001 and the
        /// cnonce is new on each call. The result is a new dictionary holding the request's headers
        /// plus Authorization and Xsess, and the request's own dictionary is left as it was.
        /// </summary>
        protected Dictionary<string, string> GenerateDigestHeaders(HTTPReq req, string realm, string nonce, string qop)
        {
            // A relative or malformed URL throws here. _sendRequest catches the exception and
            // reports it as code -1.
            Uri uri = new Uri(req.Url);
            string urlPath = uri.AbsolutePath;

            MD5 md5 = MD5.Create();
            byte[] ha1 = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Username + ":" + realm + ":" + Password));
            byte[] ha2 = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(req.Method + ":" + urlPath));

            string cNonce = GenerateRandomNonce();
            string nc = "00000001";
            byte[] digest = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(GetHexString(ha1)+":"+nonce+":"+nc+":"+cNonce+":"+qop+":"+GetHexString(ha2)));
            string responseStr = GetHexString(digest);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (var kv in req.Headers) { headers.Add(kv.Key, kv.Value); }

            headers["Authorization"] = "Digest username=\"" + Username + "\",realm=\"" + realm + "\","
                +"nonce=\"" + nonce + "\",uri=\"" + urlPath + "\",qop=\""+ qop + "\",nc="+nc +",cnonce=\""+ cNonce + "\",response=\"" + responseStr + "\"";
            headers["Xsess"] = "y";
            
            return headers;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff" and the output
        /// is always twice the input length.
        /// </summary>
        protected string GetHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Eight random bytes give a 16-character hex client nonce.
        /// </summary>
        protected string GenerateRandomNonce()
        {
            RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[8];
            random.GetBytes(bytes);
            return GetHexString(bytes);
        }

        /// <summary>
        /// Callback mode: the response reaches only onReceivedFromServer, and the return value and
        /// headers are discarded.
        /// </summary>
        public void SendRequest(HTTPReq request, int timeout)
        {
            _sendRequest(request, timeout, true, out UNUSED_HEADERS);
        }
        
        /// <summary>
        /// The one send path for every public request method. It returns the body only when
        /// callbacks is false and the send succeeds, and null otherwise. Every exception, including
        /// one thrown by an event handler inside the try, is caught and reported through
        /// reportHttpError instead of propagating.
        /// </summary>
        private string _sendRequest(HTTPReq request, int timeout, bool callbacks, out Dictionary<string,string> responseHeaders)
        {
            string result = null;
            // Assigned first so the out parameter has a value on every early return and failure
            // path.
            responseHeaders = UNUSED_HEADERS;
            try
            {
                // Cookie and digest changes go to this copy, not to the caller's HTTPReq. Copy
                // also replaces null headers with an empty dictionary, so the header lookups below
                // never see null.
                HTTPReq copy = request.Copy();
                if (SessionId != null)
                {
                    if (!copy.Headers.ContainsKey("Cookie"))
                    {
                        copy.Headers.Add("Cookie", "session_id=" + SessionId);
                    }
                    else
                    {
                        string cookies = copy.Headers["Cookie"];
                        // Appends only when no cookie in the header is already named session_id.
                        // "a=1" becomes "a=1;session_id=X", while "session_id=old" is left as it
                        // is.
                        if (cookies.IndexOf(";session_id=") < 0 && cookies.IndexOf("session_id=") != 0)
                        {
                            copy.Headers["Cookie"] = cookies + ";session_id=" + SessionId;
                        }
                    }
                    this.Debug("Set cookie header for existing session");
                }

                Verbose("To Fetch: " + copy.Url);
                if (copy.Headers.Count > 0)
                {
                    Verbose("Request headers:");
                    foreach (var kv in copy.Headers)
                    {
                        Verbose("Key=" + kv.Key + ", Value=" + LogHeaderValue(kv.Key, kv.Value));
                    }
                }

                HTTPCommsRequest commsRequest = CreateRequest(copy);

                Verbose("About to send: " + copy.Url);
                HTTPCommsResponse commsResponse = commsRequest.send(timeout);
                Verbose("Response: "+(commsResponse == null ? "null" : commsResponse.StatusMessage));

                // With no response the legacy handler gets (0, null), the newer one gets the text
                // "Null comms response", and cookie handling is skipped.
                if (commsResponse == null)
                {
                    if (onHttpError != null) { onHttpError(0, null); }
                    if (onReceivedHttpError != null) { onReceivedHttpError(request, 0, "Null comms response"); }
                    return null;
                }
				

                if (commsResponse.Headers.Count > 0)
                {
                    Verbose("Response headers:");
                    foreach (var kv in commsResponse.Headers)
                    {
                        Verbose("Key=" + kv.Key + ", Value=" + LogHeaderValue(kv.Key, kv.Value));
                    }
                }

                if (AutomaticallyProcessDigest)
                {
                    if (commsResponse.Headers.ContainsKey("XWWW-Authenticate") || commsResponse.Headers.ContainsKey("WWW-Authenticate"))
                    {
                        // The retry is skipped when the challenge response itself carries an
                        // Authorization header.
                        if (!commsResponse.Headers.ContainsKey("Authorization"))
                        {
                            string authHeader;
                            if (commsResponse.Headers.ContainsKey("XWWW-Authenticate"))
                                authHeader = commsResponse.Headers["XWWW-Authenticate"];
                            else
                                authHeader = commsResponse.Headers["WWW-Authenticate"];
                            authHeader = authHeader.Replace("Digest ", "");
                            // Parses comma-separated key=value pairs with quoted or bare values
                            // and strips the quotes. realm="r", nonce="n", qop="auth,auth-int"
                            // gives realm=r, nonce=n, qop=auth,auth-int. A missing realm, nonce or
                            // qop, or a repeated key, throws and is reported as code -1.
                            var values = Regex.Matches(authHeader, "([\\w-]+)\\s*=\\s*(\"[^\"]*\"|[^,]*)").Cast<Match>();
                            var dict = values.ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value.Trim().Replace("\"", ""));

                            // The resend is built from the request this response answered, the
                            // copy made above. The stored session and its Cookie header are
                            // dropped so the resend carries only the digest credentials.
                            copy = commsResponse.CommsRequest.Request;
                            SessionId = null;
                            copy.Headers.Remove("Cookie");
                            // If any qop option is exactly "auth", "auth" is used; otherwise the
                            // raw qop string is hashed as it is. For example, "auth-int, auth"
                            // gives "auth".
                            copy.Headers = GenerateDigestHeaders(copy, dict["realm"], dict["nonce"], dict["qop"].Split(',').Any(q => q.Trim() == "auth") ? "auth" : dict["qop"]);

                            this.Debug("Resending request with authentication");
                            commsRequest = CreateRequest(copy);
                            // Only one retry is made. If the second response is challenged again,
                            // it is passed on as it is.
                            commsResponse = commsRequest.send(timeout);
                        }
                    }
                }

                // Splits on ';' and then at the first '=' in each part, and removes spaces from
                // the values. "session_id=ab cd; Path=/" stores "abcd", and a part with no '='
                // maps to an empty value. A name that appears twice makes ToDictionary throw,
                // which is reported as an error.
                if (commsResponse.Headers.ContainsKey("Set-Cookie"))
                {
                    string cookies = commsResponse.Headers["Set-Cookie"];
                    var values = cookies.Split(';');
                    var cookieList = values.Select(value => value.Trim().Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1].Replace(" ","") : "");
                    if (cookieList.ContainsKey("session_id"))
                    {
                        SessionId = cookieList["session_id"];
                        Verbose("Session cookie set");
                    }
                }

                if (callbacks)
                {
                    if (onReceivedFromServer != null) { onReceivedFromServer(commsResponse); }
                }
                else
                {
                    responseHeaders = commsResponse.Headers;
                    result = commsResponse.getBody();
                }
            }
            catch (HTTPCommsException e)
            {
                Janus.Debug.Debug.LogException(e);
                if (e.Response == null)
                {
                    reportHttpError(request, -1, null, e);
                }
                else
                {
                    reportHttpError(request, e.Response.StatusCode, e.Response.getBody(), e);
                }
            }
            catch (Exception e)
            {
                Janus.Debug.Debug.LogException(e);
                reportHttpError(request, -1, null, e);
            }
            return result;
        }

        /// <summary>
        /// The timeout of 0 passed on here makes HTTPCrestronRequest.send use its 60-second
        /// default; the same holds for the other request helpers.
        /// </summary>
        public string GetRequest(string url, Dictionary<string, string> headers)
        {
            Dictionary<string, string> unusedHeaders;
            return GetRequest(url, headers, out unusedHeaders);
        }

        public string GetRequest(string url, Dictionary<string, string> headers, out Dictionary<string, string> respHeaders)
        {
            HTTPReq req = new HTTPReq("GET", url, headers);
            return _sendRequest(req, 0, false, out respHeaders);
        }

        public string PostRequest(string url, string postData)
        {
            return PostPutRequest("POST", url, postData, null);
        }

        public string PostRequest(string url, string postData, Dictionary<String, String> headers)
        {
            return PostPutRequest("POST", url, postData, headers);
        }

        public string PutRequest(string url, string postData)
        {
            return PostPutRequest("PUT", url, postData, null);
        }

        public string PutRequest(string url, string postData, Dictionary<String, String> headers)
        {
            return PostPutRequest("PUT", url, postData, headers);
        }

        public string DeleteRequest(string url, Dictionary<string, string> headers)
        {
            Dictionary<string, string> unusedHeaders;
            return DeleteRequest(url, headers, out unusedHeaders);
        }

        public string DeleteRequest(string url, Dictionary<string, string> headers, out Dictionary<string, string> respHeaders)
        {
            HTTPReq req = new HTTPReq("DELETE", url, headers);
            return _sendRequest(req, 0, false, out respHeaders);
        }

        /// <summary>
        /// type is passed through unchecked. HTTPSClient's request mapping sends any method other
        /// than POST, PUT or DELETE as GET.
        /// </summary>
        public string PostPutRequest(string type, string url, string postData, Dictionary<string, string> headers)
        {
            HTTPReq req = new HTTPReq(type, url, headers);
            req.Body = postData;
            Dictionary<string, string> unusedHeaders;
            return _sendRequest(req, 0, false, out unusedHeaders);
        }

        /// <summary>
        /// Only raises the status event; no network work happens here.
        /// </summary>
        public void Connect()
        {
            if (onConnectionStatusChanged != null)
                onConnectionStatusChanged(true);

            //Doesn't really need to connect anything.
        }

        public void Disconnect()
        {
            if (onConnectionStatusChanged != null)
                onConnectionStatusChanged(false);

            //Doesn't really need to disconnect anything either..
        }

        public bool IsConnected
        {
            get { return true; } //Well we kind of are always connected... This is for Sockets and things...
        }

        /// <summary>
        /// Reads the bytes as an ASCII URL and performs a GET, then re-encodes the body as ASCII
        /// for onReceivedFromNetwork. A null or empty body raises no event.
        /// </summary>
        public void SendData(byte[] data)
        {
            //Parse the received data as a HTTP GET.
            string url = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
            string value = GetRequest(url, null);
            if (value != null && value.Length > 0 && onReceivedFromNetwork != null)
                onReceivedFromNetwork(System.Text.Encoding.ASCII.GetBytes(value));
        }

        /// <summary>
        /// Only HTTPMsg objects are handled. Other objects, and methods other than the four
        /// upper-case names, are ignored without any event.
        /// </summary>
        public void SendData(Object data)
        {
            HTTPMsg msg = data as HTTPMsg;

            if (msg != null)
            {
                switch (msg.Method)
                {
                    case "POST":
                        String res = PostRequest(msg.Url, msg.Data, msg.Headers);

                        if (res != null && res.Length > 0 && onReceivedFromNetwork != null)
                        {
                            onReceivedFromNetwork(System.Text.Encoding.ASCII.GetBytes(res));
                        }
                        break;
                    case "PUT":
                        String res1 = PutRequest(msg.Url, msg.Data, msg.Headers);

                        if (res1 != null && res1.Length > 0 && onReceivedFromNetwork != null)
                        {
                            onReceivedFromNetwork(System.Text.Encoding.ASCII.GetBytes(res1));
                        }
                        break;
                    case "GET":
                        String res2 = GetRequest(msg.Url, msg.Headers);

                        if (res2 != null && res2.Length > 0 && onReceivedFromNetwork != null)
                        {
                            onReceivedFromNetwork(System.Text.Encoding.ASCII.GetBytes(res2));
                        }
                        break;
                    case "DELETE":
                        String res3 = DeleteRequest(msg.Url, msg.Headers);

                        if (res3 != null && res3.Length > 0 && onReceivedFromNetwork != null)
                        {
                            onReceivedFromNetwork(System.Text.Encoding.ASCII.GetBytes(res3));
                        }
                        break;
                }
            }
        }
        
        #region Prepare request (Abstract)

        /// <summary>
        /// Subclass hook that turns an HTTPReq into a sendable request. _sendRequest calls it once
        /// per send and again for a digest retry.
        /// </summary>
        protected abstract HTTPCommsRequest CreateRequest(HTTPReq request);

        #endregion

        #region Exceptions (deprecated)
        
        /// <summary>
        /// For code &lt; 0, content is replaced by the exception text before both events are
        /// raised. The last log line names the caller's original request, not the modified copy.
        /// </summary>
        private void reportHttpError(HTTPReq req, int code, string content, Exception e)
        {
            if (code < 0)
            {
                content = e.ToString();
                this.Debug("HTTP Exception: Null response sent: " + content);
					//Changed to a debug output as sometimes an error event here is undesired/unavoidable (ie initiating a connection where connectivity is not certain).
            }
            else
            {
                this.Debug("HTTP " + code + " Exception: " + e.ToString());
            }

            if (onHttpError != null) { onHttpError(code, content); }
            if (onReceivedHttpError != null) { onReceivedHttpError(req, code, content); }

            this.Debug("...in response to: " + req.Method + " " + req.Url);
        }

        #endregion

        #region Comms Interface

        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
        
        [Obsolete("Please use onReceivedHttpError and MessageHandlerHTTP instead")]
        public event HttpErrorEventHandler onHttpError;

        #endregion

        /// <summary>
        /// Raised only in callback mode, through SendRequest and SendRequest alone, with the full
        /// response object.
        /// </summary>
        public event ReceivedFromHTTPEventHandler onReceivedFromServer;
        /// <summary>
        /// Receives the caller's original HTTPReq, the status code (0 or -1 when no HTTP status
        /// exists), and the content or error text.
        /// </summary>
        public event ErrorFromHTTPEventHandler onReceivedHttpError;
    }

    [ComVisible(true)]
    public class HTTPSClient : HTTPClientBase
    {
        /// <summary>
        /// One wrapper is shared by every request this client creates. Settings applied for one
        /// request, such as UserAgent or Accept, remain for later requests that do not set them.
        /// </summary>
        private ICrestronClient _client;

        public HTTPSClient()
        {
            _client = new CrestronClientHTTPS();
        }

        protected override HTTPCommsRequest CreateRequest(HTTPReq request)
        {
            return new HTTPCrestronRequest(this.Debug, Username, Password, _client, request);
        }

        /// <summary>
        /// Adapts Crestron's HttpsClient to ICrestronClient and keeps its settings alive across a
        /// replacement client.
        /// </summary>
        protected class CrestronClientHTTPS : ICrestronClient
        {
            HttpsClient _client;

            public CrestronClientHTTPS()
            {
                _client = new HttpsClient();
                _client.HostVerification = true;
                _client.PeerVerification = true;
            }

            /// <summary>
            /// Assigning null changes nothing when no user name is set; otherwise any value,
            /// including null, is passed through. Password follows the same rule.
            /// </summary>
            public string UserName { set {if (value != null || _client.UserName != null) _client.UserName = value; } }
            public string Password { set {if (value != null || _client.Password != null) _client.Password = value; } }
            public string UserAgent { set { _client.UserAgent = value; } }
            public bool KeepAlive { set { _client.KeepAlive = value; } }
            public string Accept { set { _client.Accept = value; } }
            public int Timeout { set { _client.Timeout = value; } }
            public bool TimeoutEnabled { set { _client.TimeoutEnabled = value; } }

            public ICrestronClientRequest NewRequest()
            {
                return new CrestronClientRequestHTTPS();
            }

            /// <summary>
            /// On any exception the HttpsClient is replaced by a new one that carries over every
            /// setting, including host and peer verification. An HttpsException is rethrown as
            /// HTTPCrestronException holding any response it carried, so HTTPCrestronRequest.send
            /// can still use that response. Other exception types are rethrown as they are.
            /// </summary>
            public ICrestronClientResponse Dispatch(ICrestronClientRequest request)
            {
                try
                {
                    return new CrestronClientResponseHTTPS(_client.Dispatch(((CrestronClientRequestHTTPS)request).Request));
                }
                catch (Exception e)
                {
                    Janus.Debug.Debug.LogException(e);
                    //We have to create a new instance because an exception may have been initiated by a corrupted socket.
                    HttpsClient client = new HttpsClient();
                    if (_client.UserName != null) client.UserName = _client.UserName;
                    if (_client.Password != null) client.Password = _client.Password;
                    client.UserAgent = _client.UserAgent;
                    client.KeepAlive = _client.KeepAlive;
                    client.Accept = _client.Accept;
                    client.Timeout = _client.Timeout;
                    client.TimeoutEnabled = _client.TimeoutEnabled;
                    client.HostVerification = _client.HostVerification;
                    client.PeerVerification = _client.PeerVerification;
                    _client = client;

                    if (e is HttpsException)
                    {
                        HttpsException exception = e as HttpsException;
                        e = new HTTPCrestronException(exception.Response == null ? null : new CrestronClientResponseHTTPS(exception.Response), exception);
                    }

                    throw e;
                }
            }
        }

        protected class CrestronClientRequestHTTPS : ICrestronClientRequest
        {
            public readonly HttpsClientRequest Request = new HttpsClientRequest();

            public UrlParser Url { get { return Request.Url; } set { Request.Url = value; } }

            /// <summary>
            /// Matching is case-sensitive, so "post", "PATCH" or null all become Get.
            /// </summary>
            public string RequestType
            {
                set
                {
                    if (value == "POST") { Request.RequestType = HttpsRequestType.Post; }
                    else if (value == "PUT") { Request.RequestType = HttpsRequestType.Put; }
                    else if (value == "DELETE") { Request.RequestType = HttpsRequestType.Delete; }
                    else { Request.RequestType = HttpsRequestType.Get; }
                }
            }

            public byte[] ContentBytes
            {
                set { Request.ContentBytes = value; }
            }

            public string ContentString
            {
                set { Request.ContentString = value; }
            }

            public string ContentType
            {
                set { Request.Header.ContentType = value; }
            }

            public void SetHeaderValue(string key, string value)
            {
                Request.Header.SetHeaderValue(key, value);
            }
        }

        protected class CrestronClientResponseHTTPS : ICrestronClientResponse
        {
            private readonly HttpsClientResponse _response;

            public CrestronClientResponseHTTPS(HttpsClientResponse response)
            {
                _response = response;
            }

            public int Code { get { return _response.Code; } }

            public string FirstHeader { get { return _response.Header.FirstHeader; } }

            public byte[] ContentBytes { get { return _response.ContentBytes; } }

            public string ContentString { get { return _response.ContentString; } }

            /// <summary>
            /// Copies into the caller's dictionary, and a later header with the same name
            /// overwrites an earlier one. The dictionary compares keys case-sensitively, which is
            /// why getBody tries three spellings of Content-Type.
            /// </summary>
            public void GetHeaders(Dictionary<string,string> outHeaders)
            {
                foreach (HttpsHeader header in _response.Header)
                {
                    outHeaders[header.Name] = header.Value;
                }
            }
        }
    }
}
