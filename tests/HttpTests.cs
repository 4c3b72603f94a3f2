/*
 * Runs the HTTP client against a local HTTP server on a free port, with Serve answering by path.
 * /echo reflects the method, the X-Test header and the body, so tests see exactly what the client
 * sent. /digest demands HTTP Digest credentials, /login and /whoami set and reflect a session
 * cookie, and any other path gets a 404 with a body. The tests cover the blocking request helpers,
 * the event-raising SendRequest and SendData paths, and a server driven by a request handler
 * object.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Crestron.SimplSharp.Net.Http;
using Janus.Comms;
using Xunit;
using static Janus.Tests.TestUtil;

namespace Janus.Tests
{
    public class HttpTests : IDisposable
    {
        const string Realm = "janus", Nonce = "n0nce==", User = "admin", Secret = "pw";
        readonly int _port = FreePort();
        readonly HTTPServer _server = new HTTPServer();
        readonly HTTPSClient _client = new HTTPSClient();

        string Url(string path) => string.Format("http://127.0.0.1:{0}{1}", _port, path);

        public HttpTests()
        {
            _server.Initialise(_port, (OnHttpRequestHandler)Serve);
            _client.Initialise(null, null, null);
        }

        public void Dispose() => _server.StopListener();

        static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        static void Serve(object sender, OnHttpRequestArgs e)
        {
            var request = e.Request;
            switch (request.Path)
            {
                case "/echo":
                    // A missing X-Test header adds nothing, which is why a PUT without headers
                    // comes back as "PUT  more" with two spaces.
                    e.Response.ContentString = request.Method + " " + request.Header.GetHeaderValue("X-Test") + " " + request.ContentString;
                    break;
                case "/digest":
                    // Splits the Authorization header into name/value pairs such as response, nc,
                    // cnonce, qop and uri, dropping optional quotes; with no header there are no
                    // pairs and the check below fails.
                    var fields = Regex.Matches(request.Header.GetHeaderValue("Authorization") ?? "", "(\\w+)=\"?([^\",]*)\"?")
                        .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
                    // Recomputes the qop form of the digest, MD5(HA1:nonce:nc:cnonce:qop:HA2),
                    // where HA1 hashes user, realm and secret and HA2 hashes method and uri, and
                    // compares it with the client's response.
                    bool valid = fields.ContainsKey("response") && fields["response"] == Md5(string.Join(":",
                        Md5(User + ":" + Realm + ":" + Secret), Nonce, fields["nc"], fields["cnonce"], fields["qop"],
                        Md5(request.Method + ":" + fields["uri"])));
                    if (valid)
                    {
                        e.Response.ContentString = "secret " + request.ContentString;
                    }
                    else
                    {
                        e.Response.Code = 401;
                        e.Response.Header.SetHeaderValue("WWW-Authenticate", "Digest realm=\"" + Realm + "\", nonce=\"" + Nonce + "\", qop=\"auth,auth-int\"");
                    }
                    break;
                case "/login":
                    // The cookie value itself contains an equals sign, so the client has to keep
                    // everything after the first one.
                    e.Response.Header.SetHeaderValue("Set-Cookie", "session_id=abc=123; Path=/");
                    e.Response.ContentString = "logged in";
                    break;
                case "/whoami":
                    e.Response.ContentString = request.Header.GetHeaderValue("Cookie") ?? "nobody";
                    break;
                default:
                    e.Response.Code = 404;
                    e.Response.ContentString = "nothing here";
                    break;
            }
        }

        [Fact]
        public void RequestsReturnTheBody()
        {
            var headers = new Dictionary<string, string> { { "X-Test", "h" } };
            Assert.Equal("GET h ", _client.GetRequest(Url("/echo"), headers));
            Assert.Equal("POST h data", _client.PostRequest(Url("/echo"), "data", headers));
            Assert.Equal("PUT  more", _client.PutRequest(Url("/echo"), "more"));
            Assert.Equal("DELETE h ", _client.DeleteRequest(Url("/echo"), headers));
            // The 404 body is returned like any other body, not treated as a failure.
            Assert.Equal("nothing here", _client.GetRequest(Url("/missing"), null));
        }

        [Fact]
        public void SendRequestRaisesReceivedOrError()
        {
            var responses = new List<HTTPResp>();
            var errors = new List<int>();
            _client.onReceivedFromServer += r => responses.Add(r);
            _client.onReceivedHttpError += (req, code, content) => errors.Add(code);

            _client.SendRequest(new HTTPReq(HTTPReq.GET, Url("/echo")), 5000);
            _client.SendRequest(new HTTPReq(HTTPReq.GET, Url("/missing")), 5000);
            // SendRequest raises onReceivedFromServer for any HTTP status, 404 included; only a
            // failed connection reaches onReceivedHttpError.
            Assert.Equal(new[] { 200, 404 }, responses.Select(r => r.StatusCode));
            Assert.Equal("GET  ", responses[0].getBody());
            Assert.Empty(errors);

            // FreePort has already released its listener, so nothing accepts on this port; the
            // request fails with code -1 and no response.
            _client.SendRequest(new HTTPReq(HTTPReq.GET, string.Format("http://127.0.0.1:{0}/", FreePort())), 5000);
            Assert.Equal(new[] { -1 }, errors);
            Assert.Equal(2, responses.Count);
        }

        [Fact]
        public void DigestChallengeIsAnsweredAndSessionCookieKept()
        {
            _client.Initialise(User, Secret);
            // The first POST meets the 401 challenge, and the payload only comes back if the
            // client resends with a digest answer.
            Assert.Equal("secret payload", _client.PostRequest(Url("/digest"), "payload"));

            Assert.Equal("nobody", _client.GetRequest(Url("/whoami"), null));
            Assert.Equal("logged in", _client.GetRequest(Url("/login"), null));
            Assert.Equal("session_id=abc=123", _client.GetRequest(Url("/whoami"), null));
            // A Cookie header from the caller is joined with the stored session cookie, caller's
            // value first, separated by a semicolon.
            Assert.Equal("a=1;session_id=abc=123", _client.GetRequest(Url("/whoami"), new Dictionary<string, string> { { "Cookie", "a=1" } }));
            _client.ClearSessionCookie();
            Assert.Equal("nobody", _client.GetRequest(Url("/whoami"), null));
        }

        [Fact]
        public void SendDataFetchesAndRaisesReceivedFromNetwork()
        {
            var received = new List<string>();
            _client.onReceivedFromNetwork += data => received.Add(Encoding.ASCII.GetString(data));
            // Raw bytes are taken as a URL to GET, while an HTTPMsg carries method, body and
            // headers; both bodies reach onReceivedFromNetwork in call order.
            _client.SendData(Encoding.ASCII.GetBytes(Url("/echo")));
            _client.SendData((object)new HTTPMsg { Method = HTTPMsg.POST, Url = Url("/echo"), Data = "msg", Headers = new Dictionary<string, string>() });
            Assert.Equal(new[] { "GET  ", "POST  msg" }, received);
        }

        class Handler : IServerRequestHandler
        {
            public void HandleResponse(OnHttpRequestArgs e) => e.Response.ContentString = "handled " + e.Request.Path;
        }

        [Fact]
        public void ServerWithRequestHandlerServesUntilStopped()
        {
            int port = FreePort();
            var server = new HTTPServer();
            server.Initialise(port, new Handler());
            string url = string.Format("http://127.0.0.1:{0}/x", port);
            Assert.Equal("handled /x", _client.GetRequest(url, null));
            server.StopListener();
            // Once the listener is stopped the request fails and GetRequest yields null instead of
            // throwing.
            Assert.Null(_client.GetRequest(url, null));
        }
    }
}
