/*
 * Picks a free port by briefly binding a TcpListener to port 0, then starts an HttpListener on
 * that URL. A background thread answers one request at a time until the listener is closed. The
 * pages table is shared by that thread and Serve(path, body); Requests is locked on itself when
 * written.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MATCH.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 for the tests: it answers each path from a table (404 for others)
    /// and keeps every request's method and URL.
    /// </summary>
    internal sealed class LoopbackHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Bodies are held as UTF-8 bytes, keyed by absolute path such as "/send".
        /// </summary>
        private readonly Dictionary<string, byte[]> pages = new Dictionary<string, byte[]>();
        /// <summary>
        /// Entries read like "GET /send?user=…", query included, which NetworkTests parses.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly string BaseUrl;

        public LoopbackHttp(Dictionary<string, string> pages)
        {
            foreach (KeyValuePair<string, string> page in pages)
                this.pages[page.Key] = Encoding.UTF8.GetBytes(page.Value);
            // Port 0 lets the OS choose a free port. It is read back and released before the
            // HttpListener claims it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends the loop.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                lock (Requests)
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.RawUrl);
                byte[] bytes;
                // The lookup uses AbsolutePath, so a query string never changes which page is
                // served.
                context.Response.StatusCode = pages.TryGetValue(context.Request.Url.AbsolutePath, out bytes) ? 200 : 404;
                bytes = bytes ?? Encoding.UTF8.GetBytes("not found");
                context.Response.ContentLength64 = bytes.Length;
                // HEAD gets the status and length but no body.
                if (context.Request.HttpMethod != "HEAD")
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>Serves these bytes at the path.</summary>
        public void Serve(string path, byte[] body)
        {
            pages[path] = body;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
