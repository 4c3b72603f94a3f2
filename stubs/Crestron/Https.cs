// Stand-in for the Crestron SDK (Crestron.SimplSharp.Net.Https): only the members this project
// calls, handed on to System.Net.Http. A reply with any status code comes back as a response; no
// reply at all throws HttpsException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using UrlParser = Crestron.SimplSharp.Net.Http.UrlParser;

namespace Crestron.SimplSharp.Net.Https
{
    public enum RequestType
    {
        Get,
        Post,
        Put,
        Delete
    }

    public class HttpsHeader
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        internal HttpsHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class HttpsHeaders : IEnumerable<HttpsHeader>
    {
        private readonly List<HttpsHeader> _headers = new List<HttpsHeader>();

        public string ContentType { get; set; }

        /// <summary>The status line of a response.</summary>
        public string FirstHeader { get; internal set; }

        public void SetHeaderValue(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new HttpsHeader(name, value));
        }

        public IEnumerator<HttpsHeader> GetEnumerator()
        {
            return _headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class HttpsClientRequest
    {
        public UrlParser Url { get; set; }
        public RequestType RequestType { get; set; }
        public byte[] ContentBytes { get; set; }
        public string ContentString { get; set; }
        public readonly HttpsHeaders Header = new HttpsHeaders();
    }

    public class HttpsClientResponse
    {
        public int Code { get; private set; }
        public byte[] ContentBytes { get; private set; }
        public readonly HttpsHeaders Header = new HttpsHeaders();

        public string ContentString
        {
            get { return Encoding.UTF8.GetString(ContentBytes); }
        }

        internal HttpsClientResponse(HttpResponseMessage response)
        {
            Code = (int)response.StatusCode;
            ContentBytes = response.Content.ReadAsByteArrayAsync().Result;
            Header.FirstHeader = string.Format("HTTP/{0} {1} {2}", response.Version, Code, response.ReasonPhrase);
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
            {
                Header.SetHeaderValue(header.Key, string.Join(", ", header.Value));
            }
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
            {
                Header.SetHeaderValue(header.Key, string.Join(", ", header.Value));
            }
        }
    }

    public class HttpsException : Exception
    {
        /// <summary>Always null here: this stand-in throws only when no reply came.</summary>
        public HttpsClientResponse Response { get; private set; }

        internal HttpsException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    public class HttpsClient
    {
        public bool HostVerification { get; set; }
        public bool PeerVerification { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserAgent { get; set; }
        public bool KeepAlive { get; set; }
        public string Accept { get; set; }
        /// <summary>Seconds; used while TimeoutEnabled.</summary>
        public int Timeout { get; set; }
        public bool TimeoutEnabled { get; set; }

        public HttpsClientResponse Dispatch(HttpsClientRequest request)
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.UseCookies = false;
            if (!HostVerification && !PeerVerification)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
            }
            using (HttpClient client = new HttpClient(handler))
            {
                if (TimeoutEnabled && Timeout > 0)
                {
                    client.Timeout = TimeSpan.FromSeconds(Timeout);
                }
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.RequestType.ToString().ToUpperInvariant()), request.Url.ToString());
                if (request.ContentBytes != null)
                {
                    message.Content = new ByteArrayContent(request.ContentBytes);
                }
                else if (request.ContentString != null)
                {
                    message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(request.ContentString));
                }
                if (request.Header.ContentType != null && message.Content != null)
                {
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.Header.ContentType);
                }
                foreach (HttpsHeader header in request.Header)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Name, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(header.Name);
                        message.Content.Headers.TryAddWithoutValidation(header.Name, header.Value);
                    }
                }
                if (UserName != null && message.Headers.Authorization == null)
                {
                    string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password));
                    message.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                }
                try
                {
                    using (HttpResponseMessage response = client.Send(message))
                    {
                        return new HttpsClientResponse(response);
                    }
                }
                catch (Exception e)
                {
                    throw new HttpsException(e);
                }
            }
        }
    }
}
