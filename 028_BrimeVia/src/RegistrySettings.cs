/*
 * Loads the deployment executable's path from a machine-wide registry value into an instance field
 * and exposes it through a read-only property.
 */
using Microsoft.Win32;

namespace BrimeVia
{

    public class RegistrySettings
    {

        #region Private Variables & Constants

        private const string ROOT32 = @"SOFTWARE\Sage Payment Solutions\CytaNix Desktop";
        private const string ROOT64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\CytaNix Desktop";

        private string _Path;

        #endregion

        #region Methods

        /// <summary>
        /// Read must be called before Path is used; if the key is absent, Path keeps its previous
        /// value, which is null on a new instance.
        /// </summary>
        public void Read()
        {
            RegistryKey rkRootPath = null;

            if (System.Environment.Is64BitOperatingSystem)
            {
                rkRootPath = Registry.LocalMachine.OpenSubKey(ROOT64);
            }
            else
            {
                rkRootPath = Registry.LocalMachine.OpenSubKey(ROOT32);
            }

            if (rkRootPath == null)
            {
                return;
            }

            // Double quotes are stripped only from the ends, so a quoted path like "C:\x\app.exe"
            // becomes C:\x\app.exe and any inner spaces are kept.
            _Path = rkRootPath.GetValue("Path").ToString().Trim(new char[] { '\"' });
        }

        #endregion

        #region Properties

        // Path to application deploy.exe
        public string Path
        {
            get { return _Path; }
        }

        #endregion
    }
}
