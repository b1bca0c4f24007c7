/*
 * Reads the installed versions of the desktop application and its deployment tool from the machine
 * registry and from file metadata, then reports whether either changed. Init must run before
 * anything installs, because it snapshots both versions into the BeforeUpgrade properties. The
 * WasUpgraded properties compare those snapshots with fresh reads, since every getter queries the
 * registry or the file again on each call. A missing key, value or file yields an empty string
 * rather than an exception, so two empty reads count as unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace InstallSEDUpdateWnd
{
    public static class SEDUpgrade
    {
        /// <summary>
        /// On a 64-bit OS the explicit Wow6432Node path is used. The choice rests only on
        /// Environment.Is64BitOperatingSystem, not on the bitness of this process.
        /// </summary>
        const string SED_REGNODE_PATH_x64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\Application Deployment\Applications\26A46608D5AA4BF6BA5D5EEA1376D09A";
        const string SED_REGNODE_PATH_x86 = @"SOFTWARE\Sage Payment Solutions\Application Deployment\Applications\26A46608D5AA4BF6BA5D5EEA1376D09A";

        const string SED_REGNODE_SPSDEPLOYMENT_PATH_x64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\CytaNix Desktop";
        const string SED_REGNODE_SPSDEPLOYMENT_PATH_x86 = @"SOFTWARE\Sage Payment Solutions\CytaNix Desktop";

        public static string SEDVersionBeforeUpgrade { get; set; }
        public static void Init()
        {
            // Without this call both stored values stay null, and null compares unequal to any
            // string, so both WasUpgraded properties would report true.
            SEDVersionBeforeUpgrade = SEDVersion;
            AppDeployVersionBeforeUpgrade = AppDeployVersion;
        }

        public static string SEDTordalorDeploymentFilePath
        {
            get
            {
                string tordalorDeploymentFilePath;

                RegistryKey rKey = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(SED_REGNODE_SPSDEPLOYMENT_PATH_x64)
                                                                      : Registry.LocalMachine.OpenSubKey(SED_REGNODE_SPSDEPLOYMENT_PATH_x86);

                // A missing key gives an empty string. A key without the value makes GetValue
                // return null, which the check below also maps to an empty string.
                object oVersion = (rKey == null) ? "" : rKey.GetValue("Path");

                if (oVersion != null)
                    tordalorDeploymentFilePath = oVersion.ToString();
                else
                    tordalorDeploymentFilePath = "";

                return tordalorDeploymentFilePath;
            }
        }

        public static string SEDVersion
        {
            get
            {
                string sVersion;

                RegistryKey rKey = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(SED_REGNODE_PATH_x64) 
                                                                      : Registry.LocalMachine.OpenSubKey(SED_REGNODE_PATH_x86);

                object oVersion = (rKey == null)?"":rKey.GetValue("Version");
                rKey?.Close();

                if (oVersion != null)
                    sVersion = oVersion.ToString();
                else
                    sVersion = "";

                return sVersion;
            }
        }

        public static string SEDExePath
        {
            get
            {
                string sExePath;

                RegistryKey rKey = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(SED_REGNODE_PATH_x64) 
                                                                      : Registry.LocalMachine.OpenSubKey(SED_REGNODE_PATH_x86);
              
                object oExePath = (rKey == null)?"":rKey.GetValue("ExePath");

                if (oExePath != null)
                    sExePath = oExePath.ToString();
                else
                    sExePath = "";

                return sExePath;
            }
        }

        public static bool SEDWasUpgraded
        {
            get
            {
                // Example: a snapshot of 1.0 and a fresh read of 1.1 give true, while two empty
                // reads give false.
                return (SEDVersionBeforeUpgrade != SEDVersion);
            }
        }

        public static string AppDeployVersionBeforeUpgrade { get; set; }

        const string APPDEPLOY_REGNODE_PATH_x64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\Application Deployment";
        const string APPDEPLOY_REGNODE_PATH_x86 = @"SOFTWARE\Sage Payment Solutions\Application Deployment";

        public static string AppDeployExePath
        {
            get
            {
                string sExePath;

                RegistryKey rKey = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(APPDEPLOY_REGNODE_PATH_x64) 
                                                                      : Registry.LocalMachine.OpenSubKey(APPDEPLOY_REGNODE_PATH_x86);

                object oExePath = (rKey == null)?"":rKey.GetValue("Path");
                rKey?.Close();

                if (oExePath != null)
                    sExePath = oExePath.ToString();
                else
                    sExePath = "";

                 return sExePath;
            }
        }

        public static string AppDeployVersion
        {
            get
            {
                string sVersion = "";
                string sAppDeployExePath = AppDeployExePath;
 
                // If the registry path is empty or points to no file, the version stays empty, so
                // a tool that is absent both before and after compares as unchanged.
                if (File.Exists(sAppDeployExePath))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(sAppDeployExePath);
                    sVersion = (versionInfo != null) ? versionInfo.FileVersion : sVersion;
                }

                return sVersion;
            }
        }

        public static bool AppDeployWasUpgraded
        {
            get
            {
                // frmMain treats the upgrade as successful when either this property or
                // SEDWasUpgraded is true.
                return (AppDeployVersionBeforeUpgrade != AppDeployVersion);
            }
        }
    }
}
