/*
 * Starts an external program and can wait a bounded time for its exit code. Arguments are set only
 * when they are non-empty. Admin uses the runas verb, which asks Windows to elevate the process.
 * Without checkProcessStatus the call returns 0 as soon as the process starts. Every failure,
 * including one from the log write, is rethrown as a plain Exception that carries the original's
 * full text.
 */
using System;
using System.Diagnostics;

namespace InstallSEDUpdateWnd
{
    public class ExecuteCL
    {
        public int Execute(string File, string args = "", bool checkProcessStatus = false, bool admin = false)
        {
            int ExitCode = 0;
            try
            {
                Logger.Write(string.Format("Arguments passed into Execute are {0}, {1}, {2}, {3}", File, args, checkProcessStatus, admin));
                Process newProcess = new Process();
                newProcess.StartInfo.FileName = File;
                if (!string.IsNullOrEmpty(args))
                {
                    newProcess.StartInfo.Arguments = args;
                }
                if (admin)
                {
                    newProcess.StartInfo.Verb = "runas";
                }
                newProcess.Start();
                if (checkProcessStatus)
                {
                    Logger.Write("Wait for distr msi to finish");
                    bool Exited = newProcess.WaitForExit(Settings1.Default.WaitForDistrMSIToFinishInMilliSeconds);
                    Logger.Write("Did the distr msi finish before we exit? " + Exited);
                    // ExitCode can only be read after the process exits, so a wait that times out
                    // leaves the result at 0, and callers see that as success.
                    if (Exited) ExitCode = newProcess.ExitCode;
                    Logger.Write("Closing process object");
                    newProcess.Close();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception(ex.ToString());
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            catch (SystemException ex)
            {
                throw new Exception(ex.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }

            return ExitCode;
        }
    }
}
