/*
 * Manages the newer desktop application: detecting whether it is running or installed, closing it,
 * installing it and launching it. Install drives Downloader through download, extraction and
 * signature verification. It then starts the verified bootstrapper elevated in quiet mode and
 * reports its exit code through onComplete when it finishes. Installation is detected through an
 * install path under HKLM, read from the Wow6432Node key on 64-bit machines and cached once found.
 * UserConfigFile makes sure a settings file exists, seeding it with tracing turned on.
 */
using CommonCL;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Installer
{
    public class SED2
    {
        /// <summary>
        /// ROOT64 is the Wow6432Node path, where 32-bit software's machine keys appear when read
        /// from a 64-bit view.
        /// </summary>
        private const string ROOT32 = @"SOFTWARE\Sage Payment Solutions\CytaNix Desktop";
        private const string ROOT64 = @"SOFTWARE\Wow6432Node\Sage Payment Solutions\CytaNix Desktop";

        public IEventLog Logger;
        private string _installPath;
        string userConfigFile;

        IntPtr _hwnd = IntPtr.Zero;
        public SED2(IEventLog logger)
        {
            Logger = logger;
        }

        private int WindowEnumProc(IntPtr hWnd, int lParam)
        {
            // As in SED1, a property named after the current user identifies this user's running
            // instance, and its value is kept as the window handle.
            string prop = "SED2" + Environment.UserDomainName + Environment.UserName;

            IntPtr ret = Win32.GetProp(hWnd, prop);

            if (ret.ToInt32() != 0)
            {
                _hwnd = ret;
                return 0;
            }
            return 1;
        }

        public bool IsRunning
        {
            get { return !IsNotRunning; }
        }

        public bool IsNotRunning
        {
            get
            {
                // Resetting _hwnd before enumerating means the result reflects only windows
                // present now, so CloseAndContinue gets a fresh handle.
                _hwnd = IntPtr.Zero;
                Win32.EnumWindowsProc ewp = new Win32.EnumWindowsProc(WindowEnumProc);
                Win32.EnumWindows(ewp, 0);

                return _hwnd == IntPtr.Zero;
            }
        }

        public bool CloseAndContinue
        {
            get
            {
                Logger.WriteEntry("Closing SED2.");
                if (!IsRunning)
                {
                    return true;
                }

                Win32.SendMessage(_hwnd, Win32.WM_SYSCOMMAND, Win32.SC_CLOSE, 0);
                return true;
            }
        }

        /// <summary>
        /// The bootstrapper starts only if Verify returns true; Download, Extract and Verify throw
        /// on errors. The return value is always 0, and the real outcome arrives later through
        /// onComplete.
        /// </summary>
        public int Install(Action<int> onComplete)
        {
            int result = 0;

            Downloader downloader = new Downloader(Logger);
            downloader.Download();
            // A missing file after Download only causes a one-second pause; the flow continues
            // either way and Verify decides.
            if (!File.Exists(downloader.zip))
            {
                Logger.WriteEntry("Waiting 1000ms for download to complete.");
                Thread.Sleep(1000);
            }


            downloader.Extract();
            if (!File.Exists(downloader.exe))
            {
                Logger.WriteEntry("Waiting 1000ms for extraction to complete.");
                Thread.Sleep(1000);
            }

            if (downloader.Verify())
            {
                Logger.WriteEntry("Download verified.");
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CytaNixDesktopBootstrapper.exe");
                    // Quiet mode, a relative log file and no restart, plus a property that tells
                    // the installer not to start the application afterwards.
                    process.StartInfo.Arguments = "/q /l \"SED1Sunset_bootstrapper.log\" /norestart LAUNCHSED=FALSE";
                    process.StartInfo.Verb = "runas";
                    Logger.WriteEntry("Bootstrapper args: " + process.StartInfo.Arguments);
                    process.EnableRaisingEvents = true;
                    process.Exited += new EventHandler((object sender, EventArgs e) =>
                    {
                        Process p = (Process)sender;
                        onComplete.Invoke(p.ExitCode);
                    });
                    // Start returns at once; the Exited handler runs on another thread when the
                    // bootstrapper exits.
                    process.Start();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("The SED2 bootstrapper exe verification failed");
            }

            return result;
        }

        public void Launch()
        {
            // Starts the application only when this user has no window of it and no deployment
            // process is running. The registry Path value is started directly.
            if (this.IsNotRunning 
                && Process.GetProcessesByName("TordalorAppDeploy").Length == 0)
            {
                Process.Start(InstallPath);
            }
        }

        public bool IsNotInstalled
        {
            get { return String.IsNullOrEmpty(InstallPath); }
        }

        public bool IsInstalled
        {
            get { return !IsNotInstalled; }
        }

        private string InstallPath
        {
            get
            {
                if (String.IsNullOrEmpty(_installPath))
                {
                    try
                    {
                        Microsoft.Win32.RegistryKey key = null;
                        // The machine-level PROCESSOR_ARCHITECTURE value, for example AMD64, picks
                        // the key; any value containing 64 selects the Wow6432Node path.
                        string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
                        if (architecture.Contains("64"))
                        {
                            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ROOT64);
                        }
                        else
                        {
                            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ROOT32);
                        }
                        // A missing key or value throws, and the catch below leaves the path null
                        // so IsNotInstalled is true; only a found path is cached.
                        _installPath = key.GetValue("Path").ToString();
                    }
                    catch (Exception)
                    {
                        _installPath = null;
                    }
                }
                return _installPath;
            }
        }

        public bool AppDeployIsRunning
        {
            get
            {
                Process[] processes = Process.GetProcessesByName("spsappdeploy");

                return processes.Count() > 0;
            }
        }

        public string UserConfigFile
        {
            get
            {
                if (String.IsNullOrEmpty(userConfigFile))
                {
                    Logger.WriteEntry("Looking for SED2 settings file.");

                    string userConfigFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Sage Payment Solutions\CytaNix Desktop";

                    if (Directory.Exists(userConfigFolder))
                    {
                        Logger.WriteEntry("Directory exists: " + userConfigFolder);
                    }
                    else
                    {
                        Logger.WriteEntry("Directory doesn't exist, creating: " + userConfigFolder);

                        Directory.CreateDirectory(userConfigFolder);
                    }

                    // Windows accepts the forward slash as a separator, so this forms a normal
                    // path inside the folder.
                    userConfigFile = userConfigFolder + "/CytaNixDesktop.settings";

                    if (File.Exists(userConfigFile))
                    {
                        Logger.WriteEntry("File exists: " + userConfigFile);
                    }
                    else
                    {
                        Logger.WriteEntry("File doesn't exist, creating: " + userConfigFile);

                        // A new file gets a minimal settings document with tracing enabled; an
                        // existing file is left untouched.
                        using (StreamWriter sw = File.CreateText(userConfigFile))
                        {
                            string contents = @"<?xml version=""1.0"" encoding=""utf-16""?>" +
                                "<Settings xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                                "<Trace>true</Trace>" +
                                "</Settings>";

                            sw.Write(contents);
                        }
                    }
                }
                return userConfigFile;
            }
        }
    }
}
