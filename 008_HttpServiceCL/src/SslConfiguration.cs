/*
 * Prepares the HTTPS endpoint for the service and tears it down again. BindPort extracts the
 * embedded certificate to a temp file and imports it with certutil. It then uses netsh to add a
 * URL reservation and an SSL certificate binding for the port, each only when a netsh show command
 * does not already list the port. RemoveBinding deletes both when they are listed. Every external
 * command runs as a separate process, and any nonzero exit code or exception makes the method
 * return false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CommonCL;

namespace HttpServiceCL
{
    public interface ISSLConfiguration
    {
        bool RemoveBinding(int port);
        bool BindPort(int port);
    }

    /// <summary>
    /// Manages the certificate and https port bindings.
    /// </summary>
    public sealed class SslConfiguration : ISSLConfiguration
    {
        /// <summary>
        /// Passed as the appid of the SSL binding.
        /// </summary>
        const string SEDguid = "{9A9F205E-3C88-427E-A4C6-9DA02F52184C}";
        /// <summary>
        /// Passed as the certhash of the SSL binding, which selects the imported certificate that
        /// serves the port.
        /// </summary>
        const string certHash = "38637d6a2bff5c4c6d1c154cd638ac9a8391879c";
        IEventLog Log;

        public SslConfiguration(IEventLog Log)
        {
            this.Log = Log;
        }

        /// <summary>
        /// Bind port for https.  
        /// </summary>
        public bool BindPort(int port)
        {
            Log.WriteEntry("Start bind port for port : " + port);
            try
            {
				// Copy certificate to temp folder
				string certPath = Path.Combine(Path.GetTempPath(), "localhost.pfx");
                // If the embedded resource is missing, the stream is null and the read throws,
                // which the catch below logs and turns into false.
                byte[] certificate = GetCertificateBytes();

                if (certificate.Length == 0)
                {
                    Log.WriteEntry("Problem with certificate");
                    return false;
                }

                // Written under a fixed name in the temp folder, so an earlier file there is
                // overwritten.
                File.WriteAllBytes(certPath, certificate);

                // Import the certificate
                if (!this.RunProcess("certutil.exe", $"-f -p PFX_PASSWORD_PLACEHOLDER -importpfx \"{certPath}\""))
                    return false;

                // The file is deleted only after certutil succeeds, because a failed import
                // returns before this point.
                File.Delete(certPath);

                // Create URL Reservation
                string bindingUrl = string.Format("https://+:{0}/", port);

                string cmd = string.Format("http show urlacl url={0}", bindingUrl);
                string portString = port.ToString();
                if (!this.ObjectExists("netsh.exe", cmd, portString))
                {
                    if (!this.RunProcess("netsh.exe", string.Format("http add urlacl url={0} user=Everyone", bindingUrl)))
                        return false;
                }

                // Create https binding
                cmd = string.Format("http show sslcert ipport=0.0.0.0:{0}", port);
                if (!this.ObjectExists("netsh.exe", cmd, portString))
                {
                    // Binds the certificate to the port on all IPv4 addresses.
                    if (!this.RunProcess("netsh.exe", string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={2}", port, certHash, SEDguid)))
                        return false;
                }                    

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteEntry(string.Format("Exception binding port : {0}.", ex.ToString()));
                return false;
            }
            finally
            {
                Log.WriteEntry("End bind port for port : " + port);
            }
        }

        private bool RunProcess(string filename, string arguments)
        {
            string toPrint = "";
            // Builds the text to log. For an sslcert add, everything from "certhash" onward is
            // cut, and for a pfx import, everything from "-p " onward, so neither the hash nor the
            // password is logged. For example, "-f -p X -importpfx ..." is logged as "-f ".
            if (arguments.Contains("http add sslcert") && arguments.IndexOf("certhash") > 0)
            {
                toPrint = arguments.Remove(arguments.IndexOf("certhash"));
            }
            else if (arguments.Contains("-importpfx") && arguments.IndexOf("-p ") >= 0)
            {
                toPrint = arguments.Remove(arguments.IndexOf("-p "));
            }
            else
            {
                toPrint = arguments;
            }
            Log.WriteEntry("Start " + filename + " " + toPrint);

            Process process = new Process();

            // The runas verb takes effect only when UseShellExecute is set, which is why output is
            // not redirected here.
            process.StartInfo.Verb = "runas";
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = arguments;
            process.Start();

            // Blocks until the tool exits, with no timeout.
            process.WaitForExit();

            Log.WriteEntry(filename + " " + toPrint + " Exit Code is " + process.ExitCode);

            // ExitCode is copied before Dispose, and only zero counts as success.
            int exitCode = process.ExitCode;

            process.Dispose();

            return (exitCode == 0);
        }

        /// <summary>
        /// Checks whether output from shell contains port
        /// </summary>
        /// <param name="filename"></param>
        /// Name of file
        /// <param name="arguments"></param>
        /// Arguements
        /// <param name="port"></param>
        /// Port string
        /// <returns></returns>
        /// Result - Yes or No
        public bool ObjectExists(string filename, string arguments, string port)
        {
            Log.WriteEntry("Checking if " + arguments + " missing");

            Process process = new Process();

            process.StartInfo.Verb = "runas";
            process.StartInfo.RedirectStandardOutput = true;
            // Redirecting standard output needs UseShellExecute off, so the runas verb has no
            // effect here.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = arguments;
            process.Start();

            // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // child process.
            string output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            Log.WriteEntry("Output from check : " + output);
            // This is a plain substring search on the whole output, and the exit code is not
            // checked.
            bool result = output.Contains(port);

            process.Dispose();

            return result;
        }

        /// <summary>
        /// Remove all network access to port.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool RemoveBinding(int port)
        {
            Log.WriteEntry("Start remove port binding for port : " + port);
            try
            {
                // Remove URL Reservation
                string bindingUrl = string.Format("https://+:{0}/", port);

                string portString = port.ToString();
                string command = string.Format("http show urlacl url={0}", bindingUrl);
                // Each removal runs only when the show command lists the port. The imported
                // certificate itself is not removed.
                if (this.ObjectExists("netsh.exe", command, portString))
                {
                    if (!this.RunProcess("netsh.exe", string.Format("http delete urlacl url={0}", bindingUrl)))
                        return false;
                }                    

                // Remove https binding
                command = string.Format("http show sslcert ipport=0.0.0.0:{0}", port);
                if (this.ObjectExists("netsh.exe", command, portString))
                {
                    if (!this.RunProcess("netsh.exe", string.Format("http delete sslcert ipport=0.0.0.0:{0}", port)))
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteEntry(string.Format("Exception removing binding : {0}.", ex.ToString()));
                return false;
            }
            finally
            {
                Log.WriteEntry("End remove port binding for port : " + port);
            }
        }

        /// <summary>
        /// Returns the text between the first pair of braces after "Application ID", or null if the
        /// output is empty or any marker is missing. For example, "Application ID : {ab-cd}" gives
        /// "ab-cd".
        /// </summary>
        private string ParseApplicaitonId(string output)
        {
            const string guidToken = "Application ID";
            string guid = null;

            if (string.IsNullOrEmpty(output))
                return guid;

            int pos = output.IndexOf(guidToken);
            if (pos < 0)
                return guid;

            pos = output.IndexOf('{', pos);
            if (pos < 0)
                return guid;

            int end = output.IndexOf('}', pos);
            if (end < 0)
                return guid;

            guid = output.Substring(pos + 1, end - (pos + 1));
            return guid;
        }

        private byte[] GetCertificateBytes()
        {
            string name = "HttpServiceCL.localhost.pfx";
            using (Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                // The buffer is sized to the whole resource. An empty resource gives zero bytes,
                // which BindPort reports as a certificate problem.
                byte[] buffer = new byte[strm.Length];
                strm.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }
    }
}
