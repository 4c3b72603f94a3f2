/*
 * Wraps a Crestron HttpServer so a caller can open it on a port with either a raw request delegate
 * or an IServerRequestHandler, and close it again.
 */
using System.Runtime.InteropServices;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net;
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
    [ComVisible(true)]
    public class HTTPServer
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(HTTPServer).FullName);

        private IServerRequestHandler _requestHandler;
        private HttpServer _server;

        public HTTPServer()
        {
            _server = new HttpServer();
        }

        public void Initialise(int portNum, OnHttpRequestHandler handler)
        {
            this._server.Port = portNum;
            this._server.OnHttpRequest += handler;
            this._server.Open();
        }

        /// <summary>
        /// Forwards each request to the handler stored by the IServerRequestHandler overload of
        /// Initialise; only that overload subscribes this method.
        /// </summary>
        private void OnLocalRequestHandler(object sender, OnHttpRequestArgs e)
        {
            this._requestHandler.HandleResponse(e);
        }

        public void Initialise(int portNum, IServerRequestHandler handler)
        {
            this._server.Port = portNum;
            this._requestHandler = handler;
            this._server.OnHttpRequest += OnLocalRequestHandler;
            this._server.Open();
        }

        public void StopListener()
        {
            this._server.Close();
        }
    }
}
