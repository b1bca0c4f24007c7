/*
 * Fetches the bootstrapper archive over HTTPS into the application's base directory. It unpacks
 * the archive by running a batch script that sits beside the executable, then checks the extracted
 * program's Authenticode signature before anything runs it. Callers read the public zip and exe
 * paths and call Download, Extract and Verify in that order, and CleanUp removes both files.
 * Verify first confirms through WinVerifyTrust that the file hash matches its signature. It then
 * builds a certificate chain and accepts a signer whose subject holds the expected publisher text,
 * falling back to a lenient chain check and finally to asking the user.
 */
using CommonCL;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Installer
{
    class Downloader
    {
        /// <summary>
        /// Event log supplied by the caller; every step writes its progress here.
        /// </summary>
        IEventLog Log;
        /// <summary>
        /// Both paths are fixed at construction to the application's base directory. Extract passes
        /// neither path to its script, so Verify only succeeds if the script writes the exe to
        /// exactly this location.
        /// </summary>
        public string zip = string.Empty;
        public string exe = string.Empty;

        public Downloader(IEventLog log)
        {
            this.Log = log;
            zip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CytaNixDesktopBootstrapper.zip");
            exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CytaNixDesktopBootstrapper.exe");
        }
        public void Download()
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    Log.WriteEntry("Downloading SED2 Bootstrapper zip to : " + zip);
                    // Deleting any earlier zip and exe first means a failed download cannot leave
                    // an old exe behind for Extract and Verify to pick up.
                    if (File.Exists(zip))
                    {
                        File.Delete(zip);
                    }
                    if (File.Exists(exe))
                    {
                        File.Delete(exe);
                    }

                    // Reload bypasses any cached copy and forces a fresh fetch from the server.
                    client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Reload);
                    // DownloadFile blocks until the whole file is written or throws; errors other
                    // than WebException, such as IO failures, propagate unchanged.
                    client.DownloadFile("https://www.vendorportal.example/install/desktopbootstrapper.zip", zip);
                }
                catch (WebException webex)
                {
                    // The WebException is rethrown as a plain Exception whose message joins the
                    // server's response body, the status name and the full exception text. The
                    // body stays empty when no response arrived, for example on a name lookup
                    // failure or timeout.
                    string responseText = "";
                    if (webex.Response != null)
                    {
                        Stream stream = webex.Response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        responseText = reader.ReadToEnd();
                    }

                    throw new Exception(responseText + " " + webex.Status.ToString() + " " + webex.ToString());
                }
            }
        }
        /// <summary>
        /// Runs the batch file with no arguments and without a shell. A missing script throws, but
        /// a nonzero exit code is only logged and Extract still returns normally, leaving Verify to
        /// find out whether the exe exists.
        /// </summary>
        public void Extract()
        {
            Log.WriteEntry("Extracting SED2 Bootstrapper exe to : " + exe);

            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unzip.bat");
            if (!File.Exists(filename))
            {
                Log.WriteEntry("The unzip file is missing.");
                throw new Exception("Extracting SED2 exe from zip failed");
            }

            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                // Redirecting standard error lets its text be logged when the script fails.
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.FileName = filename;
                p.Start();
                // Reading stderr to the end before WaitForExit avoids a hang where the script
                // blocks on a full pipe buffer while this side waits for it to exit.
                string output = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Log.WriteEntry("Extraction exit code: " + p.ExitCode.ToString());

                if (p.ExitCode != 0)
                {
                    Log.WriteEntry("Error while extracting bootstrapper exe from zip:");
                    Log.WriteEntry(output);
                }
            }
        }
        public void CleanUp()
        {
            if (File.Exists(zip))
            {
                File.Delete(zip);
            }
            if (File.Exists(exe))
            {
                File.Delete(exe);
            }
        }
        /// <summary>
        /// Returns false for a missing exe, a hash mismatch, an unreadable certificate, a wrong
        /// publisher name or a user refusal. Returns true when the chain builds and the name
        /// matches, when the lenient check passes, or when the user accepts the prompt. Exceptions
        /// thrown outside the inner try are wrapped and rethrown instead.
        /// </summary>
        public bool Verify()
        {
            try
            {
                if (!File.Exists(exe))
                {
                    Log.WriteEntry("The SED2 Bootstrapper exe does not exist");
                    return false;
                }
                X509Certificate2 certificate = null;
                X509Certificate signingCert;
                try
                {
                    // CreateFromSignedFile only extracts the signer certificate and throws if the
                    // file carries no Authenticode signature. It does not check that the content
                    // still matches the signature, which is why the hash check follows.
                    signingCert = X509Certificate.CreateFromSignedFile(exe);
                    if (!IsFileSignatureIntact(exe))
                    {
                        Log.WriteEntry("Bootstrapper signature verification failed: file hash does not match signature");
                        return false;
                    }
                    certificate = new X509Certificate2(signingCert);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry("Exception trying to get certificate. " + ex.ToString());
                    return false;
                }
                if (certificate != null)
                {
                    Boolean cer_chain_okay = false;

                    X509Chain chain = new X509Chain();
                    // Revocation is not consulted, so building the chain needs no CRL or OCSP
                    // access; the five-minute timeout bounds any other URL retrieval the chain
                    // engine performs.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 5, 0);
                    // Ignoring NotTimeNested lets a chain pass when a certificate's validity
                    // period does not fall inside its issuer's.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeNested;

                    // Build returns false if any element reports a status outside the ignored
                    // flag, for example an expired certificate or an untrusted root.
                    cer_chain_okay = chain.Build(certificate);

                    string publisher = string.Empty;

                    if (cer_chain_okay == true)
                    {
                        // The publisher check is a substring test on the whole distinguished name,
                        // so the text may appear in any attribute. A null subject yields a
                        // placeholder that lacks the expected text and falls into the rejection
                        // branch.
                        string certName = certificate.SubjectName != null ? certificate.SubjectName.Name : "Publisher string is null";

                        if (certName.Contains("Sage Payment Solutions, Inc."))
                        {
                            return true;
                        }
                        else
                        {
                            Log.WriteEntry("Invalid certificate name string: " + certName);
                            return false;
                        }
                    }
                    else
                    {
                        // When the full chain fails, only the leaf and the root are rechecked,
                        // with NotTimeNested tolerated. If that also fails, every element status
                        // and every chain status is gathered into one string for the prompt and
                        // the log.
                        bool isVerified = PerformOurValidation(chain.ChainElements);

                        if (!isVerified)
                        {
                            var status = chain.ChainStatus;
                            var sb = new System.Text.StringBuilder();

                            foreach (X509ChainElement element in chain.ChainElements)
                            {
                                foreach (X509ChainStatus estatus in element.ChainElementStatus)
                                {
                                    sb.AppendFormat("{0} - {1}", estatus.Status, estatus.StatusInformation);
                                }
                            }

                            foreach (X509ChainStatus item in status)
                            {
                                sb.AppendFormat("{0} - {1}", item.Status, item.StatusInformation);
                            }

                            // The user decides here. No logs the details with the certificate's
                            // validity dates and issuer and rejects the file; any other dialog
                            // result accepts it.
                            using (tordalorMessageBox msgBox = new tordalorMessageBox())
                            {
                                msgBox.Message = Installer.Resource1.VerifyProblem + sb.ToString() + Installer.Resource1.ContinuePrompt;
                                msgBox.Yes = Installer.Resource1.Yes;
                                msgBox.No = Installer.Resource1.No;

                                if (msgBox.ShowDialog() == System.Windows.Forms.DialogResult.No)
                                {
                                    Log.WriteEntry("Authenticode Verification Error. "
                                        + sb.ToString()
                                        + "Publisher : " + publisher
                                        + "Valid From :" + certificate.GetEffectiveDateString()
                                        + "Valid To :" + certificate.GetExpirationDateString()
                                        + "Issued By :" + certificate.Issuer);
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    Log.WriteEntry("Bootstrapper signature verification failed: Null certificate object");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original exception text in the message, so callers see one
                // exception type whatever went wrong.
                throw new Exception("Bootstrapper signature verification failed: " + ex.ToString());
            }
        }
        /// <summary>
        /// Element 0 of an X509Chain is the signing certificate and the last element is the root.
        /// Both may report only NoError or NotTimeNested, either one must carry the publisher text,
        /// and intermediates are not inspected. Example: a leaf with no errors but a root reporting
        /// UntrustedRoot returns false in the second loop.
        /// </summary>
        private bool PerformOurValidation(X509ChainElementCollection chainElements)
        {
            try
            {
                foreach (X509ChainStatus element in chainElements[0].ChainElementStatus)
                {
                    if (element.Status != X509ChainStatusFlags.NoError && element.Status != X509ChainStatusFlags.NotTimeNested)
                    {
                        return false;
                    }
                }

                if (!chainElements[chainElements.Count - 1].Certificate.SubjectName.Name.Contains("Sage Payment Solutions, Inc.")
                    && !chainElements[0].Certificate.SubjectName.Name.Contains("Sage Payment Solutions, Inc."))
                {
                    return false;
                }

                foreach (X509ChainStatus element in chainElements[chainElements.Count - 1].ChainElementStatus)
                {
                    if (element.Status != X509ChainStatusFlags.NoError && element.Status != X509ChainStatusFlags.NotTimeNested)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception, such as indexing an empty collection or a null subject name,
                // counts as a failed check.
                return false;
            }

            return true;
        }

        /// <summary>
        /// These layouts mirror the native WINTRUST_FILE_INFO and WINTRUST_DATA structs field for
        /// field, so field order and sizes must stay as they are. The Unicode charset marshals the
        /// path as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        // Checks that the file contents match the hash in its Authenticode signature.
        private static bool IsFileSignatureIntact(string path)
        {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            fileInfo.pcwszFilePath = path;
            // The file info is copied into unmanaged memory because WinTrustData refers to it by
            // pointer. Each struct's size goes into its cbStruct so the native side can recognise
            // the layout.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WinTrustData data = new WinTrustData();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
                data.dwUIChoice = 2;          // WTD_UI_NONE
                data.fdwRevocationChecks = 0; // WTD_REVOKE_NONE
                data.dwUnionChoice = 1;       // WTD_CHOICE_FILE
                data.pFile = pFile;
                data.dwStateAction = 0;       // WTD_STATEACTION_IGNORE
                // Hash-only mode compares the file's digest with the signed digest without
                // validating the certificate chain, which Verify does separately.
                data.dwProvFlags = 0x200;     // WTD_HASH_ONLY_FLAG
                Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
                // Zero means success; any other return, including trust failures reported as
                // HRESULTs, counts as a mismatch.
                return WinVerifyTrust(IntPtr.Zero, action, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // allocated, before the block itself is released.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
