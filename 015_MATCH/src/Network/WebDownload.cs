/*
 * Checks whether remote files exist and downloads them over HTTP, HTTPS and FTP, picking a client
 * for each URL. Exists and Download branch first on the URL scheme and then on whether the URL
 * text contains one of two host strings in the code. One FTP host is handled by the Chilkat Ftp2
 * component on port 990 and one HTTPS host by WebClient; all other URLs go through FtpWebRequest,
 * HttpWebRequest or WebClient. The constructor supplies the credentials and proxy, which some
 * branches read and the plain HTTP check does not. Failures go through WriteWebDownloadLog to a
 * daily file under the application folder and are not rethrown: Exists returns false, and Download
 * returns normally.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

using MATCH.Logger;

namespace MATCH.Network
{
    public class WebDownload
    {
        /// <summary>
        /// Set only by the four-argument constructor. After the parameterless constructor it stays
        /// null, and branches that read UserName from it throw into their catch blocks.
        /// </summary>
        NetworkCredential credential;

        public NetworkCredential UserCredential { get { return credential; } }

        string hostName;

        public string HostName { get { return hostName; } }

        /// <summary>
        /// The four-argument constructor fills this with the given proxy, or
        /// WebRequest.DefaultWebProxy when none is given; the parameterless constructor leaves it
        /// null.
        /// </summary>
        IWebProxy proxy;

        public IWebProxy Proxy { get { return proxy; } }

        public WebDownload()
        {
        }
        /// <summary>
        /// A null proxy argument is replaced by the system default proxy. Any exception here is
        /// logged and not thrown, so the object is still created.
        /// </summary>
        public WebDownload(string UserId, string Pwd, string HostName, IWebProxy proxy)
        {
            try
            {
                credential = new NetworkCredential(UserId, Pwd);
                hostName = HostName;
                if (proxy == null)
                {
                    this.proxy = WebRequest.DefaultWebProxy;
                }
                else
                {
                    this.proxy = proxy;
                }
            }
            catch (Exception ex)
            {
                WriteWebDownloadLog("Function : " + MethodBase.GetCurrentMethod().Name
                    + " ---> Error Message: " + ex.Message.ToString() + " ---> Error StackTrace: "
                    + ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Returns true only when the file is confirmed. On the Chilkat host that means a size
        /// above zero; on other FTP URLs, a successful size request; on the WebClient host, a
        /// non-null stream; elsewhere, status 200 for a HEAD request. Any exception, including a
        /// malformed URL or an unsupported scheme, reaches the outer catch and gives false.
        /// </summary>
        public bool Exists(string url)
        {
            bool urlExists = false;

            try
            {
                Uri requestUri = new Uri(url);
                WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " - Requested URL/File Path : " + requestUri);

                if (String.Compare(requestUri.Scheme, "ftp", true) == 0)
                {
                    if (url.Trim().Contains("ftp://sftp.mcxindia.com"))
                    {
                        /* Code to check file on FTP location (sftp.mcxindia.com) using Chilkat library */
                        int FileNameStartIndex = url.LastIndexOf("/") + 1;
                        // The file name is the text after the last '/', with each "%20" turned
                        // back into a space. The directory is the URI path with the same change
                        // and the file name removed. For example, path "/a/b/my%20file.csv" gives
                        // "my file.csv" and "/a/b/".
                        string FileName = System.Text.RegularExpressions.Regex.Replace(url.Substring(FileNameStartIndex, url.Length - FileNameStartIndex), "%20", @" ");
                        string DirectoryFilePath = System.Text.RegularExpressions.Regex.Replace(requestUri.PathAndQuery, "%20", @" ");
                        string DirectoryPath = DirectoryFilePath.Replace(FileName, "");

                        Chilkat.Ftp2 ftp2 = new Chilkat.Ftp2();
                        // Hostname is built from the scheme and host only, so no port or path in
                        // the URL reaches Connect. Port 990 and passive mode are set in the code.
                        ftp2.Hostname = requestUri.Scheme.ToString() + "://" + requestUri.Host.ToString();
                        // Surrounding whitespace is trimmed from the stored user name and password
                        // before they are used.
                        ftp2.Username = credential.UserName.Trim();
                        ftp2.Password = credential.Password.Trim();
                        ftp2.Passive = true;
                        ftp2.PassiveUseHostAddr = true;
                        ftp2.Port = 990;

                        bool success = ftp2.Connect();

                        if (success == true)
                        {
                            bool success2 = ftp2.ChangeRemoteDir(DirectoryPath);
                            if (success2 == true)
                            {
                                // Only a size above zero counts as present, so an empty file is
                                // reported as missing, the same as one that is not found.
                                if (ftp2.GetSizeByName(FileName) > 0)
                                {
                                    urlExists = true;
                                }
                                else
                                {
                                    urlExists = false;
                                    WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to find file size of file Name : " + FileName.ToString()
                                        + " . May be file name is changed or file not present in directory : " + DirectoryPath.ToString());
                                }
                            }
                            else
                            {
                                urlExists = false;
                                WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to find directory path : " + DirectoryFilePath.ToString());
                            }
                        }
                        else
                        {
                            // LastErrorText holds the component's account of the failed connection
                            // and goes into the log entry.
                            String errorText = ftp2.LastErrorText.ToString();
                            urlExists = false;
                            WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to connect to SFTP URL : " + url.ToString() + " Error Details " + errorText);
                        }
                    }
                    else
                    {
                        FtpWebResponse response = null;

                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(requestUri);
                        request.Proxy = this.Proxy;
                        request.Credentials = this.UserCredential;
                        // GetFileSize makes the server report the size without sending the file.
                        // An error reply surfaces as WebException and is caught below.
                        request.Method = WebRequestMethods.Ftp.GetFileSize;
                        try
                        {

                            // Replaces the credentials and proxy set just above. The user name and
                            // password are Unicode-normalized into a new NetworkCredential, and
                            // the proxy is cleared, so this request goes direct whatever proxy the
                            // constructor stored.
                            request.Credentials = new NetworkCredential(credential.UserName.Normalize(), credential.Password.Normalize());
                            request.Proxy = null;

                            response = (FtpWebResponse)request.GetResponse();
                            // Reaching this line means the server answered the size request,
                            // whatever size it reported.
                            urlExists = true;

                        }
                        catch (WebException ex)
                        {
                            urlExists = false;
                            WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString()
                        + " ---> Error StackTrace: " + ex.StackTrace.ToString()
                        + " URL/Requested URI is : " + requestUri.ToString());
                        }
                        finally
                        {
                            request = null;
                            if (response != null)
                            {
                                response.Close();
                            }
                            response = null;
                        }
                    }
                    return urlExists;
                }
                else if (String.Compare(requestUri.Scheme, "http", true) == 0 || String.Compare(requestUri.Scheme, "https", true) == 0)
                {
                    // Contains is a substring test on the trimmed URL, so the host string anywhere
                    // in the URL selects this branch.
                    if (url.Trim().Contains("https://www.nseifsc.com/"))
                    {
                        /* START : Code to Check WebFile Exists using WEB CLIENT */
                        Uri webRequestURI = new Uri(url);
                        using (WebClient client = new WebClient())
                        {
                            try
                            {
                                client.Credentials = credential;
                                client.Proxy = proxy;

                                // SecurityProtocol is a process-wide setting. Setting TLS 1.2 here
                                // affects every later request in the application, not only this
                                // client.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // The stream returned by OpenRead is closed as soon as it has
                                // been obtained.
                                Stream openedStream = client.OpenRead(webRequestURI.ToString());
                                if (openedStream != null)
                                {
                                    openedStream.Close();
                                    urlExists = true;
                                    WriteWebDownloadLog("Using WebClient Request:  File exists or found on server with URL ==> " + webRequestURI.ToString());
                                }
                                else
                                {
                                    urlExists = false;
                                    WriteWebDownloadLog("Using WebClient Request:  File does not exists or not found on server with URL ==> " + webRequestURI.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                urlExists = false;
                                // The error is logged here and handled locally, so the outer catch
                                // is not reached and false is returned below.
                                WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message + " | URL: " + url);
                                client.Dispose();
                            }
                        }
                        return urlExists;
                        /* END : Code to Check WebFile Exists using WEB CLIENT */
                    }
                    else
                    {
                        /* START : Code to Check WebFile Exists using HttpWebRequest */
                        HttpWebResponse response = null;
                        // This check uses the system default proxy and the current user's default
                        // credentials, not the credentials or proxy passed to the constructor.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);

                        //Using Default Proxy and network Credentials
                        request.Proxy = WebRequest.DefaultWebProxy;
                        request.Credentials = CredentialCache.DefaultCredentials;
                        request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        // HEAD asks for headers only, so the body is not downloaded. KeepAlive
                        // false closes the connection after the reply.
                        request.Method = "HEAD";
                        request.KeepAlive = false;
                        request.Accept = "*/*";
                        request.UserAgent = ".NET 2.0.50727.5420";
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        // GetResponse throws WebException for error statuses such as 404; that
                        // reaches the outer catch, which returns false. The lines below deal with
                        // statuses that come back without an exception.
                        response = (HttpWebResponse)request.GetResponse();
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            response.Close();
                            WriteWebDownloadLog("Using HttpWebRequest:  File exists or found on server with URL ==> " + requestUri.ToString());
                            return true;
                        }
                        WriteWebDownloadLog("Using HttpWebRequest:  File does not exists or found on server with URL ==> " + requestUri.ToString() + " with Response status Code: " + response.StatusCode + " and Response Status " + response.StatusDescription);
                        response.Close();
                        return false;
                        /* END : Code to Check WebFile Exists using HttpWebRequest */
                    }
                }
                else
                {
                    WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Invalid protocol. Protocol not supported. URL/Requested URI is : " + requestUri.ToString());
                    // This exception is caught by the outer handler, so the caller gets false
                    // rather than an exception.
                    throw new Exception("Invalid protocol. Protocol not supported.");
                }
            }
            catch (Exception ex)
            {
                WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString()
                    + " ---> URL is : " + url.ToString() + " ---> Error StackTrace: " + ex.StackTrace.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes the remote file to downloadFilePath. A scheme other than http, https or ftp does
        /// nothing. Every error, including a malformed URL, is logged and swallowed, so a caller
        /// has to check the file on disk to tell success from failure.
        /// </summary>
        public void Download(string url, string downloadFilePath)
        {
            try
            {
                Uri requestUri = new Uri(url);

                string newFilePath = downloadFilePath;
                WriteWebDownloadLog(MethodBase.GetCurrentMethod().Name + " - URL is : " + url);
                WriteWebDownloadLog(MethodBase.GetCurrentMethod().Name + " - Download File Path is : " + downloadFilePath);

                if (String.Compare(requestUri.Scheme, "http", true) == 0 || String.Compare(requestUri.Scheme, "https", true) == 0)
                {
                    // This host gets a browser-style User-Agent. A null Proxy is replaced by an
                    // empty WebProxy, which has no address, so the request goes direct.
                    if (url.Trim().Contains("https://www.nseifsc.com/"))
                    {
                        /* START : Code to Download file using WEB CLIENT */
                        using (WebClient client = new WebClient())
                        {
                            // Expect100Continue and SecurityProtocol are process-wide
                            // ServicePointManager settings, not settings of this client.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (this.Proxy == null)
                            {
                                WebProxy wp = new WebProxy();
                                client.Proxy = wp;
                            }
                            else
                            {
                                client.Proxy = this.Proxy;
                            }
                            client.Headers.Add("Accept: */*");
                            client.Headers.Add("User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 4.5)");
                            // DownloadFile overwrites any file already at downloadFilePath and
                            // throws WebException on an error status, which the outer catch logs.
                            client.DownloadFile(requestUri, downloadFilePath);
                            WriteWebDownloadLog(requestUri + " ==> File Downloaded successfully on path : " + downloadFilePath);
                        }
                        /* END : Code to Download file using WEB CLIENT */
                    }
                    else
                    {
                        using (WebClient client = new WebClient())
                        {
                            WriteWebDownloadLog("Using WebClient Request to download file from URL: " + requestUri);

                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (this.Proxy != null)
                            {
                                WriteWebDownloadLog("Proxy is : " + this.Proxy);
                                client.Proxy = this.Proxy;
                            }
                            else
                            {
                                WriteWebDownloadLog("Proxy is set to null");
                                WebProxy wp = new WebProxy();
                                client.Proxy = wp;
                            }
                            if (proxy != null)
                            {
                                WriteWebDownloadLog("proxy is : " + this.proxy);
                                client.Proxy = this.proxy;
                            }
                            else
                            {
                                WriteWebDownloadLog("proxy is set to null");
                                WebProxy wp = new WebProxy();
                                client.Proxy = wp;
                            }
                            // Other HTTP hosts get a short User-Agent header instead of the
                            // browser-style one.
                            client.Headers.Add("Accept: */*");
                            client.Headers.Add("User-Agent:.NET 2.0.50727.5420");
                            client.DownloadFile(requestUri, downloadFilePath);
                            WriteWebDownloadLog("Using WebClient Request File downloaded successfully from URL : " + requestUri + " and file downloaded to path: " + downloadFilePath);
                        }
                    }
                }
                else if (String.Compare(requestUri.Scheme, "ftp", true) == 0)
                {
                    if (url.Trim().Contains("ftp://sftp.mcxindia.com"))
                    {
                        Uri requestUri1 = new Uri(url);
                        int FileNameStartIndex = url.LastIndexOf("/") + 1;
                        string FileName = System.Text.RegularExpressions.Regex.Replace(url.Substring(FileNameStartIndex, url.Length - FileNameStartIndex), "%20", @" ");
                        string DirectoryFilePath = System.Text.RegularExpressions.Regex.Replace(requestUri1.PathAndQuery, "%20", @" ");
                        string DirectoryPath = DirectoryFilePath.Replace(FileName, "");

                        // Same connection setup as in Exists: scheme and host only, trimmed
                        // credentials, passive mode and port 990.
                        Chilkat.Ftp2 ftp2 = new Chilkat.Ftp2();
                        ftp2.Hostname = requestUri1.Scheme.ToString() + "://" + requestUri1.Host.ToString();
                        ftp2.Username = credential.UserName.Trim();
                        ftp2.Password = credential.Password.Trim();
                        ftp2.Passive = true;
                        ftp2.PassiveUseHostAddr = true;
                        ftp2.Port = 990;
                        string newfilename = string.Empty;

                        bool success = ftp2.Connect();

                        if (success == true)
                        {
                            bool success2 = ftp2.ChangeRemoteDir(DirectoryPath);
                            if (success2 == true)
                            {
                                if (ftp2.GetSizeByName(FileName) > 0)
                                {
                                    // GetFile saves the remote file straight to downloadFilePath.
                                    ftp2.GetFile(FileName, downloadFilePath);

                                    // Cuts the path back to its directory, keeping the last
                                    // backslash; for example "C:\data\x.csv" gives "C:\data\".
                                    newFilePath = newFilePath.Substring(0, newFilePath.LastIndexOf(@"\") + 1);
                                    bool FileFound = false;

                                    string[] File1 = System.IO.Directory.GetFiles(newFilePath, "*.csv");
                                    foreach (string File11 in File1)
                                    {
                                        string filename = Path.GetFileName(File11);


                                        FileName = FileName.Substring(0, FileName.IndexOf("."));

                                        if (filename.ToString().Trim() == FileName.ToString().Trim())
                                        {
                                            newfilename = Path.Combine(downloadFilePath);

                                            File.Copy(File11, newfilename, true);
                                            FileFound = true;
                                        }

                                        if (!FileFound && !File.Exists(newFilePath))
                                        {
                                            string filefullname = newFilePath + FileName + ".csv";

                                            File.Create(filefullname).Close();

                                            File.Open(filefullname, FileMode.Open);
                                            newfilename = Path.Combine(filefullname);
                                            File.Copy(File11, newfilename, true);
                                            FileFound = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // In this branch, failures to connect, change directory or
                                    // find a non-empty file are only logged; the method then
                                    // returns normally without a file.
                                    WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to find file size of file Name : " + FileName.ToString() + " . May be file name is changed or file not present in directory : " + DirectoryPath.ToString());
                                }
                            }
                            else
                            {
                                WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to find directory path : " + DirectoryFilePath.ToString());
                            }
                        }
                        else
                        {
                            String errorText = ftp2.LastErrorText.ToString();
                            WriteWebDownloadLog("Function Name : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: Unable to connect to SFTP URL : " + url.ToString() + " Error Details " + errorText);
                        }
                    }
                    else
                    {
                        // Uses the stored credentials with no proxy. DownloadData holds the whole
                        // file in memory before it is written, and File.Create replaces any
                        // existing file at the path.
                        using (WebClient client = new WebClient())
                        {
                            client.Credentials = new NetworkCredential(this.UserCredential.UserName, this.UserCredential.Password);
                            client.Proxy = null;
                            byte[] result = client.DownloadData(requestUri);
                            using (FileStream fs = File.Create(downloadFilePath))
                            {
                                fs.Write(result, 0, result.Length);
                                fs.Close();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                WriteWebDownloadLog("Function : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString() + " ---> Error StackTrace: " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Downloads into a new temporary file from Path.GetTempFileName, which creates an empty
        /// file, and returns its path. Because the two-argument Download swallows its errors, a
        /// failed download can still return the path of an empty temp file. An empty string comes
        /// back only when GetTempFileName itself fails.
        /// </summary>
        public string Download(string url)
        {
            string newFilePath = string.Empty;
            try
            {
                newFilePath = Path.GetTempFileName();
                WriteWebDownloadLog(MethodBase.GetCurrentMethod().Name + " - URL is : " + url);
                Download(url, newFilePath);
                return newFilePath;
            }
            catch (Exception ex)
            {
                WriteWebDownloadLog("Function : " + MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString() + " ---> Error StackTrace: " + ex.StackTrace.ToString());
                return newFilePath;
            }
        }

        /// <summary>
        /// Makes sure the ApplicationLog folder exists next to the executable, then appends the
        /// message as an Information entry to a file named after the current date as yyyyMMdd.txt.
        /// A new FileLogger is made for each call, so the LogEncryption setting applies here too.
        /// Any logging failure is swallowed so that it cannot stop the caller.
        /// </summary>
        private void WriteWebDownloadLog(string message)
        {
            try
            {
                //Create Directory for Application Error Log if not existing
                if (!Directory.Exists((Application.StartupPath) + @"\ApplicationLog"))
                    Directory.CreateDirectory((Application.StartupPath) + @"\ApplicationLog");

                FileLogger flog = new FileLogger(Application.StartupPath + @"\ApplicationLog\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                flog.Write(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
