/*
 * Reads an installed deployment tool's path from a machine-wide registry value, then reports the
 * file version of that executable and of a distributer executable beside its folder. Each property
 * reads the registry again and returns an empty string when anything is missing.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;


namespace BrimeVia
{
    static public class RegistryCL
    {
        private const string SED2_ROOTPATH_32 = @"SOFTWARE\Sage Payment Solutions\Application Deployment";
        private const string SED2_ROOTPATH_64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\Application Deployment";

        /// <summary>
        /// On 64-bit Windows the key is read under Wow6432Node, where the machine keys of 32-bit
        /// programs live; a missing key or a missing Path value both give an empty string.
        /// </summary>
        private static string CheckRegistry()
        {
            // SED 2.0 Registry key
            RegistryKey rk = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(SED2_ROOTPATH_64) : Registry.LocalMachine.OpenSubKey(SED2_ROOTPATH_32);
            object value = rk == null ? "" : rk.GetValue("Path");

            // return path
            if (value != null)
            {
                return value.ToString();
            }

            return "";
        }

        /// <summary>
        /// The value is not cached: each get repeats the registry lookup, and the two version
        /// properties call it more than once per read.
        /// </summary>
        static public string AppDeployExePath
        {
            get { return CheckRegistry(); }
        }

        static public string AppDistributerVersion
        {
            get
            {
                // Stays empty unless the deploy exe and the sibling ..\Application
                // Distributer\FenrerixConnectDesktopDistributer.exe both exist.
                string result = "";

                // does the application deploy exist?
                if (File.Exists(AppDeployExePath))
                {
                    // get the folder where the application resides
                    string filePath = Path.Combine(Path.GetDirectoryName(AppDeployExePath), @"..\Application Distributer", "FenrerixConnectDesktopDistributer.exe");

                    // check that file exist
                    if (File.Exists(filePath))
                    {
                        // FileVersion comes from the file's version resource and can be null if
                        // the file has none.
                        result = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                    }
                }

                return result;
            }
        }
        static public string AppDeployVersion
        {
            get
            {
                string result = "";

                // does the application deploy exist?
                if (File.Exists(AppDeployExePath))
                {
                    result = FileVersionInfo.GetVersionInfo(AppDeployExePath).FileVersion;
                }

                return result;
            }
        }
    }
}
