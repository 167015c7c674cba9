/*
 * Checks whether a remote file exists and downloads it over HTTP, HTTPS or FTP, using the
 * credentials and proxy fixed at construction. Exists probes FTP with a file-size request and HTTP
 * or HTTPS with a HEAD request, and reports every failure as false instead of throwing. Download
 * passes the URL to a WebClient that writes to a given path. The one-argument overload makes a
 * temporary file, downloads into it and returns its path.
 */
using System;

using System.Net;
using System.IO;
using System.Web;

namespace MATCH.Network 
{
    public class WebDownload
    {
        private NetworkCredential credential;
        private string hostName;
        private IWebProxy proxy;

        #region Properties
        public NetworkCredential UserCredential
        {
            get 
            {
                return credential; 
            }
        }

        public string HostName
        {
            get
            {
                return hostName;
            }
        }

        public IWebProxy Proxy
        {
            get 
            {
                return proxy; 
            }
        }
        #endregion 

        #region Constructor
        /// <summary>
        /// Leaves credential, host name and proxy null, so later requests are given null
        /// credentials and a null proxy.
        /// </summary>
        public WebDownload()
        {
        }

        public WebDownload(string UserId, string Pwd, string HostName, IWebProxy proxy)
        {
            credential = new NetworkCredential(UserId, Pwd);
            hostName = HostName;
            // A null proxy argument falls back to the system default proxy, so this constructor
            // never stores null there.
            if (proxy == null)
            {
                this.proxy = WebRequest.DefaultWebProxy;
            }
            else
            {
                this.proxy = proxy; 
            }
        }
        #endregion

        #region Public methods
        public bool Exists(string url)
        {
            try
            {
                System.Uri httpURL = new System.Uri(url);

                //See whether ftp 
                if (string.Compare(httpURL.Scheme, "ftp", true) == 0)
                {
                    var ftp_response = (FtpWebResponse)null;
                    var ftp_Request = (FtpWebRequest)FtpWebRequest.Create(httpURL);
                    ftp_Request.Proxy = this.Proxy;
                    
                    ftp_Request.Credentials = credential;
                    // A size query succeeds only when the server can report that file, so a
                    // missing file raises WebException, which the catch below turns into false.
                    ftp_Request.Method = WebRequestMethods.Ftp.GetFileSize;
                    bool returnValue = false;
                    try
                    {
                        ftp_response = (FtpWebResponse)ftp_Request.GetResponse();
                        returnValue = true;
                    }
                    catch (System.Net.WebException)
                    {
                        returnValue = false;
                    }                    
                    finally
                    {
                        // Runs after both success and failure, so any response that was opened is
                        // closed before returning.
                        ftp_Request = null;

                        if (ftp_response != null)
                            ftp_response.Close();

                        ftp_response = null;
                    }
                    return returnValue;
                }

                //See whether http
                if (string.Compare(httpURL.Scheme, "http", true) == 0 || string.Compare(httpURL.Scheme, "https", true) == 0)
                {
                    var request = (HttpWebRequest)HttpWebRequest.Create(httpURL);
                    request.Proxy = this.Proxy;
                    // HEAD fetches only headers, so existence is checked without transferring the
                    // body.
                    request.Method = "HEAD";
                    request.KeepAlive = false;
                    request.Accept = "*/*";
                    request.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

                    var response = (HttpWebResponse)request.GetResponse();
                    var statusCode = response.StatusCode;

                    response.Close();

                    // Error statuses make GetResponse throw and end in the outer catch; a success
                    // code other than 200, such as 204, falls through to false.
                    if (statusCode == HttpStatusCode.OK)
                        return true;
                }
                else
                    throw new System.Exception("Invalid protocol. Protocol not supported.");

                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public void Download(string url, string downloadFilePath)
        {
            var httpWCFileDownload = new WebClient();
            
            httpWCFileDownload.Credentials = credential;

            httpWCFileDownload.Proxy = this.Proxy;
            System.Uri httpURL = new System.Uri(url);

            // Accept and User-Agent headers are added only for HTTP and HTTPS; FTP downloads go
            // out without them.
            if (string.Compare(httpURL.Scheme, "http", true) == 0 || string.Compare(httpURL.Scheme, "https", true) == 0)
            {
                httpWCFileDownload.Headers.Add("Accept: */*");
                httpWCFileDownload.Headers.Add("User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)");
            }
            httpWCFileDownload.DownloadFile(httpURL, downloadFilePath);

            httpWCFileDownload.Dispose();
            httpWCFileDownload = null;
        }

        public string Download(string url)
        {
            // GetTempFileName creates an empty file, which DownloadFile then overwrites; nothing
            // here deletes it afterwards.
            string downloadFilePath = Path.GetTempFileName();

            this.Download(url, downloadFilePath);

            return downloadFilePath;
        }
        #endregion
    }
}
