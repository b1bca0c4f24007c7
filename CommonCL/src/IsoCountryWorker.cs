using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Threading.Tasks;

namespace CommonCL
{
    /// <summary>
    /// Loads the ISO 3166 country and subdivision lists in the background from the address in
    /// the application setting "IsoCountryUrl" (an XML DataSet with the tables Country and
    /// Subdivision). <see cref="Result"/> stays null when no address is set or the load fails.
    /// </summary>
    public class IsoCountryWorker
    {
        /// <summary>
        /// Raised on the worker's thread once the load has ended.
        /// </summary>
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        /// <summary>
        /// The lists read, or null.
        /// </summary>
        public DataSet Result { get; private set; }

        /// <summary>
        /// Starts the load and returns at once.
        /// </summary>
        public void RunWorkerAsync()
        {
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    string url = ConfigurationManager.AppSettings["IsoCountryUrl"];
                    if (!string.IsNullOrEmpty(url))
                    {
                        DataSet ds = new DataSet();
                        ds.ReadXml(url);
                        Result = ds;
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                RunWorkerCompleted?.Invoke(this, new RunWorkerCompletedEventArgs(Result, error, false));
            });
        }
    }
}
