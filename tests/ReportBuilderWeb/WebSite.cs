/*
 * Starts the report builder site once for the test run and gives tests a Browser to drive it.
 * WebSite copies the shipped data files into a fresh folder and starts a TdsServer on them. It
 * then copies the site, points its database config at that server's port, launches the site under
 * mono with an xsp host on a free loopback port, and waits until the start page answers. Tests
 * reach the data folder through LogFromNow and Answer. Browser keeps cookies across requests,
 * rebuilds form posts from a page's hidden fields, and turns HTTP error pages into exceptions that
 * carry the error message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MATCH.Tests.NewProtector;
using SqlServerStandIn;

namespace MATCH.Tests.ReportBuilderWeb
{
    /// <summary>
    /// The web report builder's site (a copy of 010's site, its member settings pointed at this
    /// stand-in) served by the xsp4 stand-in on a free loopback port, with the SQL Server stand-in
    /// on a copy of the data that ships with the site. Started once for the test run.
    /// </summary>
    public sealed class WebSite
    {
        /// <summary>
        /// Lazy starts everything on the first read of Instance and only once, even when several
        /// threads ask at the same time.
        /// </summary>
        private static readonly Lazy<WebSite> instance = new Lazy<WebSite>(() => new WebSite());
        public static WebSite Instance { get { return instance.Value; } }

        /// <summary>
        /// A fresh temp folder for this run holds the data files, the call log and any replies that
        /// tests rewrite.
        /// </summary>
        public readonly string Data = TestFiles.NewFolder();
        public readonly string BaseUrl;
        private readonly TdsServer server;
        private readonly Process xsp;

        private WebSite()
        {
            // Tests work on copies, so rewritten replies never touch the files in the repository.
            foreach (string file in Directory.GetFiles(Path.Combine(ProtectorFixture.Repo, "010_MATCHReportBuilderWeb", "standin-data")))
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
            server = new TdsServer(0, Data, Path.Combine(Data, "calls.log"));
            // The server is started before the site so that the config rewrite below can use its
            // Port.
            server.Start();

            string site = Path.Combine(TestFiles.NewFolder(), "site");
            Copy(Path.Combine(ProtectorFixture.Repo, "010_MATCHReportBuilderWeb", "site"), site);
            string config = Path.Combine(site, "App_Data", "WebDBConfig.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,14330", "127.0.0.1," + server.Port));

            // Binding to port 0 makes the OS pick a free loopback port, and the listener is
            // stopped right away so xsp can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" --address 127.0.0.1 --port {1} --root \"{2}\" --nonstop",
                Path.Combine(ProtectorFixture.Repo, "stubs", "Xsp4", "bin", "Debug", "Xsp4StandIn.exe"), port, site))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // MONO_IOMAP=all makes mono ignore case and separator differences in file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            xsp = Process.Start(start);
            // Both output streams are read and thrown away so that a full pipe buffer cannot block
            // the xsp process.
            xsp.OutputDataReceived += (s, e) => { };
            xsp.ErrorDataReceived += (s, e) => { };
            xsp.BeginOutputReadLine();
            xsp.BeginErrorReadLine();
            // Either event stops xsp and the database server when the test run unloads or exits.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            // Polls the start page every half second. After 60 failed tries (about 30 seconds),
            // the filter no longer catches, and the 61st failure's WebException reaches the
            // caller.
            for (int i = 0; ; i++)
            {
                try { new Browser(BaseUrl).Get("/Default.aspx"); break; }
                catch (WebException) when (i < 60) { System.Threading.Thread.Sleep(500); }
            }
        }

        private static void Copy(string from, string to)
        {
            // Files are copied first and then each subfolder recursively, creating the target
            // folders as it goes.
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        private void Stop()
        {
            // The process can end between the check and Kill; that InvalidOperationException is
            // ignored so the server is still disposed.
            try { if (!xsp.HasExited) xsp.Kill(); } catch (InvalidOperationException) { }
            server.Dispose();
        }

        /// <summary>
        /// The returned function, when called, gives the calls logged in Data since LogFromNow was
        /// called, so a test can bracket one step between the two.
        /// </summary>
        public Func<string> LogFromNow()
        {
            return ProtectorFixture.LogFromNowIn(Data);
        }

        /// <summary>
        /// Rewrites the reply that the server reads from Data for the named file; it stays until
        /// written again, which is why tests restore it themselves.
        /// </summary>
        public void Answer(string file, params string[] tables)
        {
            ProtectorFixture.AnswerIn(Data, file, tables);
        }
    }

    /// <summary>A browser's session with the site: cookies, postbacks with the page's hidden fields, JSON-RPC calls.</summary>
    public sealed class Browser
    {
        /// <summary>
        /// Every request in this session uses the same container, so cookies from the start page go
        /// out with later requests.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly string baseUrl;
        /// <summary>
        /// Each successful Send sets this along with Bytes, so downloads can be checked after Get
        /// or Post.
        /// </summary>
        public string ContentDisposition;

        /// <summary>
        /// Reading WebSite.Instance here starts the shared site if no test has started it yet.
        /// </summary>
        public Browser() : this(WebSite.Instance.BaseUrl)
        {
        }

        /// <summary>
        /// WebSite uses this overload to probe its own address while it is still being constructed,
        /// without reading Instance.
        /// </summary>
        internal Browser(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }
        public byte[] Bytes;

        /// <summary>A session signed on through the start page, which lands on the report manager.</summary>
        public static Browser SignedOn(out string manager)
        {
            Browser browser = new Browser();
            manager = browser.Get("/Default.aspx");
            return browser;
        }

        public string Get(string path)
        {
            return Send(path, "GET", null, null);
        }

        /// <summary>Posts the form of the page as a browser does: its hidden fields and these fields.</summary>
        public string Post(string path, string page, params string[] fields)
        {
            // Hidden fields go in first and named fields overwrite them by key, so a test can
            // replace __EVENTTARGET or any hidden value.
            Dictionary<string, string> form = new Dictionary<string, string>();
            // The pattern needs type="hidden" first in the tag; other inputs are posted only when
            // passed in fields.
            foreach (Match m in Regex.Matches(page, "<input type=\"hidden\"[^>]*>"))
            {
                // A tag without a value attribute yields an empty string, and values are
                // HTML-decoded because the page holds them encoded.
                Match name = Regex.Match(m.Value, " name=\"([^\"]+)\""), value = Regex.Match(m.Value, " value=\"([^\"]*)\"");
                form[name.Groups[1].Value] = WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            // The fields must come in name, value pairs.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            // Both keys and values are percent-encoded, and the dictionary's order sets the order
            // of the body.
            string body = string.Join("&", form.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return Send(path, "POST", "application/x-www-form-urlencoded", body);
        }

        /// <summary>A postback raised by a control, as __doPostBack sends it.</summary>
        public string PostBack(string path, string page, string target, string argument, params string[] fields)
        {
            // The event target and argument go before fields, so fields can still override them.
            return Post(path, page, new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", argument }.Concat(fields).ToArray());
        }

        /// <summary>A JSON-RPC call to RBService, as the pages' script makes it; the reply's text.</summary>
        public string Rpc(string method, params object[] parameters)
        {
            // Strings are quoted with their inner quotes escaped, booleans become lowercase, and
            // anything else uses ToString; for example, Rpc("M", "a", true, 3) sends params
            // ["a",true,3].
            string json = string.Format("{{\"id\":1,\"method\":\"{0}\",\"params\":[{1}]}}", method,
                string.Join(",", parameters.Select(p => p is string ? "\"" + ((string)p).Replace("\"", "\\\"") + "\"" : p is bool ? p.ToString().ToLower() : p.ToString())));
            return Regex.Unescape(Send("/ReportBuilder/RBService.ashx", "POST", "application/json", json));
        }

        private string Send(string path, string method, string contentType, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
            request.Method = method;
            request.CookieContainer = cookies;
            // The timeout is in milliseconds: 180000 is three minutes.
            request.Timeout = 180000;
            if (body != null)
            {
                // Only posts have a body; Get passes null, so nothing is written.
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (MemoryStream content = new MemoryStream())
                {
                    // The whole reply is buffered so that Bytes keeps the raw content while the
                    // text is decoded as UTF-8.
                    response.GetResponseStream().CopyTo(content);
                    Bytes = content.ToArray();
                    ContentDisposition = response.Headers["Content-Disposition"];
                    return Encoding.UTF8.GetString(Bytes);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status still carries the server's error page, whose exceptionMessage
                // heading (or, if that is absent, the whole page) becomes the message. Failures
                // with no response stay WebException, which the startup loop relies on.
                string error = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                Match message = Regex.Match(error, "exceptionMessage\">(.*?)</h2>", RegexOptions.Singleline);
                throw new InvalidOperationException(method + " " + path + ": " + (message.Success ? message.Groups[1].Value : error), ex);
            }
        }
    }
}
