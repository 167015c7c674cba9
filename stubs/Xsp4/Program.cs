// Stands in for xsp4, the ASP.NET web server of mono-xsp4, whose server cannot start under
// Mono 6.8: its Server, XSPWebSource and XSPWorker classes hold fields of Mono.Security's old
// TLS types, which Mono 6.8 no longer has (mono/mono#18500), and its request broker takes only
// its own worker. This serves a site over plain HTTP with ASP.NET's own hosting
// (System.Web.Hosting): each request, read by HttpListener, is run by HttpRuntime in the site's
// application domain. Options as xsp4's: --address, --port, --root, --nonstop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Xsp4StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "127.0.0.1", root = Directory.GetCurrentDirectory();
            int port = 8080;
            bool nonstop = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--address": address = args[++i]; break;
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--root": root = Path.GetFullPath(args[++i]); break;
                    case "--nonstop": nonstop = true; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 1;
                }
            }
            // The host class is created in the site's domain, which loads assemblies from its bin.
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            // Unlike xsp4, this writes a copy of its own assembly into the site's bin folder,
            // creating that folder if it is missing and overwriting a copy already there.
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(bin, Path.GetFileName(typeof(Program).Assembly.Location)), true);
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, port));
            listener.Start();
            Console.WriteLine("Listening on address: {0}", address);
            Console.WriteLine("Root directory: {0}", root);
            Console.WriteLine("Listening on port: {0}", port);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
                }
            }) { IsBackground = true }.Start();
            if (nonstop)
                Thread.Sleep(Timeout.Infinite);
            Console.WriteLine("Hit Return to stop the server.");
            Console.ReadLine();
            listener.Stop();
            return 0;
        }

        private static void Serve(SiteHost host, HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                SiteRequest siteRequest = new SiteRequest
                {
                    Verb = request.HttpMethod,
                    RawUrl = request.RawUrl,
                    Local = request.LocalEndPoint.Address.ToString(),
                    LocalPort = request.LocalEndPoint.Port,
                    Remote = request.RemoteEndPoint.Address.ToString(),
                    RemotePort = request.RemoteEndPoint.Port,
                };
                foreach (string name in request.Headers.AllKeys)
                    siteRequest.Headers[name] = request.Headers[name];
                using (MemoryStream body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    siteRequest.Body = body.ToArray();
                }
                SiteResponse response = host.Process(siteRequest);
                context.Response.StatusCode = response.Status;
                context.Response.StatusDescription = response.StatusText;
                foreach (KeyValuePair<string, string> header in response.Headers)
                {
                    if (header.Key == "Content-Length" || header.Key == "Transfer-Encoding" || header.Key == "Connection" || header.Key == "Server")
                        continue;
                    context.Response.AppendHeader(header.Key, header.Value);
                }
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }
    }

    [Serializable]
    public class SiteRequest
    {
        public string Verb, RawUrl, Local, Remote;
        public int LocalPort, RemotePort;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
    }

    [Serializable]
    public class SiteResponse
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body;
    }

    /// <summary>Lives in the site's application domain and runs each request through HttpRuntime.</summary>
    public class SiteHost : MarshalByRefObject
    {
        public SiteResponse Process(SiteRequest request)
        {
            WorkerRequest worker = new WorkerRequest(request);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return worker.Response;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly SiteRequest request;
        private readonly string path, query;
        private readonly MemoryStream body = new MemoryStream();
        public readonly SiteResponse Response = new SiteResponse();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(SiteRequest request)
            : base(Split(request.RawUrl)[0].TrimStart('/'), Split(request.RawUrl)[1], TextWriter.Null)
        {
            this.request = request;
            path = Split(request.RawUrl)[0];
            query = Split(request.RawUrl)[1];
        }

        private static string[] Split(string rawUrl)
        {
            int q = rawUrl.IndexOf('?');
            return q < 0 ? new[] { HttpUtility.UrlDecode(rawUrl), string.Empty } : new[] { HttpUtility.UrlDecode(rawUrl.Substring(0, q)), rawUrl.Substring(q + 1) };
        }

        public override string GetHttpVerbName() { return request.Verb; }
        // HTTP/1.0 to ASP.NET, so that it writes the body whole (HttpListener frames the reply).
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRawUrl() { return request.RawUrl; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        public override string GetPathInfo() { return string.Empty; }
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, path.TrimStart('/')); }
        public override string GetQueryString() { return query; }
        public override string GetRemoteAddress() { return request.Remote; }
        public override int GetRemotePort() { return request.RemotePort; }
        public override string GetLocalAddress() { return request.Local; }
        public override int GetLocalPort() { return request.LocalPort; }
        public override byte[] GetPreloadedEntityBody() { return request.Body; }
        public override int GetPreloadedEntityBodyLength() { return request.Body.Length; }
        public override int GetTotalEntityBodyLength() { return request.Body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override string GetKnownRequestHeader(int index)
        {
            string value;
            return request.Headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return request.Headers.TryGetValue(name, out value) ? value : null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (KeyValuePair<string, string> header in request.Headers)
                if (GetKnownRequestHeaderIndex(header.Key) < 0)
                    headers.Add(new[] { header.Key, header.Value });
            return headers.ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
            Response.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            Response.Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Response.Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = 0, n;
                while (read < buffer.Length && (n = file.Read(buffer, read, buffer.Length - read)) > 0)
                    read += n;
                body.Write(buffer, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            Response.Body = body.ToArray();
            Done.Set();
        }
    }
}
