using System;
using System.Net;

namespace InstallSEDUpdateWnd
{
    /// <summary>
    /// Applies the DownLoadTimeoutInMilliSecs setting as the Timeout of every web request this
    /// client creates, including those from DownloadFile.
    /// </summary>
    public class TORDALORWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = Settings1.Default.DownLoadTimeoutInMilliSecs;
            return w;
        }
    }
}
