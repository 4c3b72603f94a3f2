// Stand-in for the Crestron SDK (Crestron.SimplSharp.Net.Http): only the members this project
// and its tests call. HttpServer serves on loopback through System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.Net.Http
{
    public class UrlParser
    {
        private readonly string _url;

        public UrlParser(string url)
        {
            _url = url;
        }

        public override string ToString()
        {
            return _url;
        }
    }

    public delegate void OnHttpRequestHandler(object sender, OnHttpRequestArgs e);

    public class HttpHeaders
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Null when the header is absent.</summary>
        public string GetHeaderValue(string name)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }

        public void SetHeaderValue(string name, string value)
        {
            Values[name] = value;
        }
    }

    public class HttpServerRequest
    {
        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public string ContentString { get; internal set; }
        public readonly HttpHeaders Header = new HttpHeaders();
    }

    public class HttpServerResponse
    {
        public int Code = 200;
        public string ContentString;
        public readonly HttpHeaders Header = new HttpHeaders();
    }

    public class OnHttpRequestArgs : EventArgs
    {
        public readonly HttpServerRequest Request = new HttpServerRequest();
        public readonly HttpServerResponse Response = new HttpServerResponse();
    }

    public class HttpServer
    {
        private HttpListener _listener;

        public int Port { get; set; }

        public event OnHttpRequestHandler OnHttpRequest;

        public void Open()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            _listener.Start();
            HttpListener listener = _listener;
            Task.Run(() => _serve(listener));
        }

        public void Close()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private async Task _serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // closed
                }
                _ = Task.Run(() => _handle(context));
            }
        }

        private void _handle(HttpListenerContext context)
        {
            OnHttpRequestArgs args = new OnHttpRequestArgs();
            args.Request.Method = context.Request.HttpMethod;
            args.Request.Path = context.Request.Url.AbsolutePath;
            foreach (string name in context.Request.Headers.AllKeys)
            {
                args.Request.Header.SetHeaderValue(name, context.Request.Headers[name]);
            }
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                args.Request.ContentString = reader.ReadToEnd();
            }

            try
            {
                OnHttpRequestHandler handler = OnHttpRequest;
                if (handler != null)
                {
                    handler(this, args);
                }
            }
            catch (Exception)
            {
                args.Response.Code = 500;
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = args.Response.Code;
            foreach (KeyValuePair<string, string> header in args.Response.Header.Values)
            {
                response.AddHeader(header.Key, header.Value);
            }
            byte[] body = Encoding.UTF8.GetBytes(args.Response.ContentString ?? "");
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
