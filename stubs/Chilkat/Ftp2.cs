// Stand-in for Chilkat's Ftp2 (not available here): the members WebDownload calls, doing FTP
// over TLS with .NET's own FtpWebRequest.
using System;
using System.IO;
using System.Net;

namespace Chilkat
{
    public class Ftp2
    {
        private string remoteDir = "/";

        public string Hostname { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Passive { get; set; }
        public bool PassiveUseHostAddr { get; set; }
        public int Port { get; set; }
        public string LastErrorText { get; private set; }

        public Ftp2()
        {
            Port = 21;
            LastErrorText = string.Empty;
        }

        public bool Connect()
        {
            return Run(WebRequestMethods.Ftp.PrintWorkingDirectory, "", null);
        }

        public bool ChangeRemoteDir(string dir)
        {
            string previous = remoteDir;
            remoteDir = dir.StartsWith("/") ? dir : previous.TrimEnd('/') + "/" + dir;
            if (Run(WebRequestMethods.Ftp.ListDirectory, "", null))
                return true;
            remoteDir = previous;
            return false;
        }

        /// <summary>The size in bytes, or -1 when it cannot be read.</summary>
        public int GetSizeByName(string fileName)
        {
            long size = -1;
            Run(WebRequestMethods.Ftp.GetFileSize, fileName, response => size = response.ContentLength);
            return (int)size;
        }

        public bool GetFile(string remoteFileName, string localFilePath)
        {
            return Run(WebRequestMethods.Ftp.DownloadFile, remoteFileName, response =>
            {
                using (Stream source = response.GetResponseStream())
                using (FileStream target = File.Create(localFilePath))
                    source.CopyTo(target);
            });
        }

        private bool Run(string method, string fileName, Action<FtpWebResponse> read)
        {
            try
            {
                string host = Hostname.Contains("://") ? new Uri(Hostname).Host : Hostname;
                UriBuilder uri = new UriBuilder("ftp", host, Port, remoteDir.TrimEnd('/') + "/" + fileName);
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri.Uri);
                request.Method = method;
                request.Credentials = new NetworkCredential(Username, Password);
                request.UsePassive = Passive;
                request.EnableSsl = true;
                request.Proxy = null;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    if (read != null)
                        read(response);
                }
                LastErrorText = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
        }
    }
}
