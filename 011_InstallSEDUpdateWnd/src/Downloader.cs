/*
 * Downloads the distributor msi into a per-user temporary folder. The constructor fixes the folder
 * and file path. It also sets the static folder path that frmMain reads when it runs msiexec, so a
 * Downloader must be constructed before that read. Download creates the folder, removes any
 * earlier copy, saves the file and turns every failure into one Exception that starts with a fixed
 * prefix.
 */
using System;
using System.IO;
using System.Net.Cache;

namespace InstallSEDUpdateWnd
{
    internal class Downloader
    {
        public string _sDistributorMsiPath = string.Empty;

        public Downloader()
        {
            _sDownloadTempFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sage Payment Solutions" + Path.DirectorySeparatorChar + "SEDUpdate" + Path.DirectorySeparatorChar);
            _sDistributorMsiPath = Path.Combine(_sDownloadTempFolderPath, "FenrerixConnectDesktopDistributer.msi");
        }

        public void Download(string sURL)
        {
            TORDALORWebClient webClient = new TORDALORWebClient();
            string sPrefix = "CytaNix Desktop Distributor msi download has failed. ";
            try
            {
                if (!Directory.Exists(_sDownloadTempFolderPath))
                {
                    Directory.CreateDirectory(_sDownloadTempFolderPath);
                }

                // Removing the old copy first means that after a failed download no earlier msi
                // remains at this path.
                if (File.Exists(_sDistributorMsiPath))
                {
                    File.Delete(_sDistributorMsiPath);
                }

                webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                webClient.DownloadFile(sURL, _sDistributorMsiPath);
            }
            catch (System.Net.WebException wex)
            {
                if (wex.Response != null)
                {
                    StreamReader readStream = new StreamReader(wex.Response.GetResponseStream());
                    readStream.ReadToEnd();
                }
                // The catch below does not see this exception, because sibling catch clauses only
                // handle exceptions thrown inside the try block.
                throw new Exception(sPrefix + " Status : " + wex.Status + " Error : " + wex.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(sPrefix + ex.ToString());
            }
            finally
            {
                webClient.Dispose();
            }
        }

        public static string _sDownloadTempFolderPath = string.Empty;
    }
}
