/*
 * Forms the layer between HTTPClientBase and the platform client. HTTPCommsRequest holds an
 * HTTPReq and sends it with a timeout, and HTTPCommsResponse exposes the status, headers and body.
 * HTTPCrestronRequest configures the shared ICrestronClient and a new platform request entirely in
 * its constructor, and send then dispatches it. An HTTPCrestronException that carries a response
 * becomes a normal response; one without a response becomes an HTTPCommsException.
 * HTTPCrestronResponse copies the status and headers up front and decodes the body lazily using
 * the Content-Type charset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Janus.Debug;

namespace Janus.Comms
{
    [ComVisible(true)]
    public abstract class HTTPCommsRequest
    {
        /// <summary>
        /// The exact HTTPReq that was sent; the digest retry in _sendRequest rebuilds its resend
        /// from it.
        /// </summary>
        public readonly HTTPReq Request;
        public HTTPCommsRequest(HTTPReq request)
        {
            Request = request;
        }

        public abstract HTTPCommsResponse send(int timeout);
    }

    [ComVisible(true)]
    public abstract class HTTPCommsResponse : HTTPResp
    {
        public readonly HTTPCommsRequest CommsRequest;

        public HTTPReq Request { get { return CommsRequest.Request; } }
        
        public int StatusCode { get; protected set; }

        public string StatusMessage { get; protected set; }

        /// <summary>
        /// Filled by the subclass constructor. Keys are matched case-sensitively.
        /// </summary>
        public Dictionary<string, string> Headers { get; protected set; }

        public HTTPCommsResponse(HTTPCommsRequest request)
        {
            CommsRequest = request;
            Headers = new Dictionary<string, string>();
        }

        public abstract byte[] getBytes();

        public abstract string getBody();
    }

    /// <summary>
    /// Response is null when the failure produced no HTTP response, which _sendRequest reports as
    /// code -1.
    /// </summary>
    class HTTPCommsException : Exception
    {
        public HTTPCommsResponse Response { get; private set; }

        public HTTPCommsException(HTTPCommsResponse response, Exception innerException)
            : base(innerException.Message, innerException)
        {
            Response = response;
        }
    }
    class HTTPCrestronException : Exception
    {
        public ICrestronClientResponse Response { get; private set; }

        public HTTPCrestronException(ICrestronClientResponse response, Exception innerException)
            : base(innerException.Message, innerException)
        {
            Response = response;
        }
    }

    class HTTPCrestronRequest : HTTPCommsRequest
    {
        private PrintDebug _debug;
        private ICrestronClient _client;
        private ICrestronClientRequest _request;

        /// <summary>
        /// All configuration happens here, including changes to the shared client, so creating a
        /// request already affects the client before send is called.
        /// </summary>
        public HTTPCrestronRequest(PrintDebug debug, string username, string password, ICrestronClient client, HTTPReq request)
            : base(request)
        {
            _debug = debug;
            _client = client;
            client.TimeoutEnabled = true;

            _request = client.NewRequest();
            _request.Url = new UrlParser(request.Url);

            _debug("HTTPCrestronRequest - Parsed URL = " + _request.Url);
            
            _request.RequestType = request.Method;
            // Bytes take precedence: when both Bytes and Body are set, only Bytes is sent.
            if (request.Bytes != null)
            {
                _request.ContentBytes = request.Bytes;
            }
            else if (request.Body != null)
            {
                _request.ContentString = request.Body;
            }

            // Platform credentials are used only when both values are present and the request has
            // no Authorization header. A digest retry, which has that header, therefore clears
            // them.
            if (username != null && password != null && !request.Headers.ContainsKey("Authorization"))
            {
                _client.UserName = username;
                _client.Password = password;
            }
            else
            {
                _client.UserName = null;
                _client.Password = null;
            }

            _debug("Request headers:");
            foreach (KeyValuePair<string,string> header in request.Headers)
            {
                _debug("Adding header: " + header.Key + ": " + HTTPClientBase.LogHeaderValue(header.Key, header.Value));
                // These four headers are also mapped onto client or request properties; every
                // header is still set as a raw header below. KeepAlive becomes true only for the
                // exact string "true".
                if (header.Key == "User-Agent")
                {
                    _client.UserAgent = header.Value;
                }
                else if (header.Key == "Content-Type")
                {
                    _request.ContentType = header.Value;
                }
                else if (header.Key == "KeepAlive")
                {
                    _client.KeepAlive = header.Value == "true";
                }
                else if (header.Key == "Accept")
                {
                    _client.Accept = header.Value;
                }
                _request.SetHeaderValue(header.Key, header.Value);
            }
        }

        public override HTTPCommsResponse send(int timeout)
        {
            ICrestronClientResponse response;
            try
            {
                if (timeout > 0)
                {
                    // Converts milliseconds to seconds, rounding to the nearest second with a
                    // minimum of 1. For example, 200 gives 1, 1499 gives 1 and 1500 gives 2; zero
                    // or negative values use 60 seconds.
                    _client.Timeout = Math.Max(1, (timeout + 500) / 1000);
                }
                else
                {
                    _client.Timeout = 60;
                }
                response = _client.Dispatch(_request);
            }
            catch (HTTPCrestronException e)
            {
                //Apparent the exception sometimes contains an actual response.
                //This means the server sent an exception back, despite it's sending a valid http response...

                response = e.Response;
                if (response == null)
                {
                    throw new HTTPCommsException(null, e.InnerException);
                }
                Debug.Debug.LogException(e);
            }

            return new HTTPCrestronResponse(_debug, this, response);
        }
    }

    class HTTPCrestronResponse : HTTPCommsResponse
    {
        protected PrintDebug _debug;
        protected ICrestronClientResponse _httpResp;

        protected byte[] _bytes;
        protected string _body;

        public HTTPCrestronResponse(PrintDebug debug, HTTPCommsRequest req, ICrestronClientResponse httpResp)
            : base(req)
        {
            _debug = debug;
            _httpResp = httpResp;
            // The status, first header line and headers are read once here, and the body is read
            // only when asked for.
            StatusCode = httpResp.Code;
            StatusMessage = httpResp.FirstHeader;
            httpResp.GetHeaders(Headers);
        }
        
        public override byte[] getBytes()
        {
            if (_bytes == null)
            {
                _bytes = _httpResp.ContentBytes;
            }
            return _bytes;
        }

        /// <summary>
        /// Decodes with Comms.BYTE_ENCODING unless Content-Type names a charset. "text/html;
        /// charset=UTF8" gives "utf-8" and "utf16" gives "utf-16". An unknown charset falls back to
        /// the default with a log entry. If decoding fails, null is returned, and because _body
        /// stays null the next call tries again.
        /// </summary>
        public override string getBody()
        {
            if (_body == null)
            {
                if (_bytes == null)
                {
                    _bytes = _httpResp.ContentBytes;
                }
                if (_bytes != null)
                {
                    Encoding encoding = Comms.BYTE_ENCODING;

                    string contentType;
                    if (Headers.TryGetValue("Content-Type", out contentType)
                            || Headers.TryGetValue("Content-type", out contentType)
                            || Headers.TryGetValue("content-type", out contentType)
                        )
                    {
                        // The charset value is captured up to the next ';', for example
                        // "text/html; charset=ISO-8859-1; x=y" gives "ISO-8859-1".
                        Match m = Regex.Match(contentType, "charset\\s*=\\s*([^;]+)");
                        if (m.Success)
                        {
                            string encodingString = m.Groups[1].Value;
                            m = Regex.Match(encodingString, "^utf([0-9]+)$", RegexOptions.IgnoreCase);
                            if (m.Success)
                            {
                                encodingString = "utf-" + m.Groups[1].Value;
                            }
                            try
                            {
                                encoding = Encoding.GetEncoding(encodingString);
                            }
                            catch (Exception e)
                            {
                                Debug.Debug.LogException(e);
                                _debug("Unsupported encoding: " + encodingString);
                            }
                        }
                    }
                    try
                    {
                        _body = encoding.GetString(_bytes, 0, _bytes.Length);
                    }
                    catch (Exception e)
                    {
                        Debug.Debug.LogException(e);
                        _debug("Unable to decode data: " + e);
                    }
                }
            }
            return _body;
        }
    }
}
