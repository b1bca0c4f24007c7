using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PublisherCL
{
    /// <summary>
    /// Installs a data extension from its package: a gzip-compressed XML document
    /// `&lt;DataExtension Id="..."&gt;&lt;File Name="..."&gt;base64&lt;/File&gt;...&lt;/DataExtension&gt;`,
    /// whose files are unpacked into `{InstallPath}\{Id}`. Events come on the thread that called
    /// InstallAsync (its synchronization context).
    /// </summary>
    public class PluginInstaller
    {
        /// <summary>
        /// Progress of an install.
        /// </summary>
        public class InstallProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The value progress counts up to.
            /// </summary>
            public int Maximum { get; set; }

            /// <summary>
            /// The progress so far, out of Maximum.
            /// </summary>
            public int ProgressPercentage { get; set; }

            /// <summary>
            /// What is being done.
            /// </summary>
            public string Status { get; set; }
        }

        /// <summary>
        /// The end of an install.
        /// </summary>
        public class InstallCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// Why the install failed; null when it succeeded.
            /// </summary>
            public Exception Error { get; set; }
        }

        /// <summary>
        /// Handles install progress.
        /// </summary>
        public delegate void InstallProgressChangedHandler(InstallProgressChangedEventArgs e);

        /// <summary>
        /// Handles the end of an install.
        /// </summary>
        public delegate void InstallCompletedHandler(object sender, InstallCompletedEventArgs e);

        /// <summary>
        /// Raised as the install goes on.
        /// </summary>
        public event InstallProgressChangedHandler InstallProgressChanged;

        /// <summary>
        /// Raised once the install has ended, successfully or not.
        /// </summary>
        public event InstallCompletedHandler InstallCompleted;

        /// <summary>
        /// Where the package is downloaded from.
        /// </summary>
        public string DownloadURL { get; set; }

        /// <summary>
        /// The data extension folder the extension's own folder is made in.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// The extension's identifier, the name of its folder.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Downloads and unpacks the package on a worker thread.
        /// </summary>
        public void InstallAsync()
        {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Install(operation);
                }
                catch (Exception x)
                {
                    error = x;
                }
                operation.PostOperationCompleted(state => InstallCompleted?.Invoke(this, new InstallCompletedEventArgs { Error = error }), null);
            });
        }

        private void Install(AsyncOperation operation)
        {
            Report(operation, 0, "Downloading data extension...");
            byte[] package;
            using (WebClient client = new WebClient())
            {
                package = client.DownloadData(DownloadURL);
            }

            XDocument document;
            using (GZipStream unzip = new GZipStream(new MemoryStream(package), CompressionMode.Decompress))
            {
                document = XDocument.Load(unzip);
            }

            string folder = Path.Combine(InstallPath, Id);
            Directory.CreateDirectory(folder);
            XElement[] files = document.Root.Elements("File").ToArray();
            for (int i = 0; i < files.Length; i++)
            {
                string name = Path.GetFileName((string)files[i].Attribute("Name"));
                Report(operation, 10 + 90 * i / files.Length, string.Format("Installing {0}...", name));
                File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String(files[i].Value));
            }
            Report(operation, 100, "Data extension installed");
        }

        private void Report(AsyncOperation operation, int percentage, string status)
        {
            InstallProgressChangedEventArgs e = new InstallProgressChangedEventArgs { Maximum = 100, ProgressPercentage = percentage, Status = status };
            operation.Post(state => InstallProgressChanged?.Invoke(e), null);
        }
    }
}
