/*
 * Wraps SSH.NET clients to work with a SimPad over the network: reading its version and serial,
 * copying files both ways, and running installer, log, configuration and reboot commands. Each
 * operation builds its own client through the Create*Client helpers, which apply the platform's
 * user name, RSA key and connection settings, and disconnects before returning. Most operations
 * report their outcome through StatusChanged rather than a return value, and the last reported
 * status is kept in ServerStatus. SSH.NET host-key, error and transfer-progress events are routed
 * into that same event. GetVersion is static and raises no events.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Renci.SshNet;
using Renci.SshNet.Common;

namespace ObbeNor
{
    class SimPadUploader
    {
        private string host;
        /// <summary>
        /// Applied as OperationTimeout to the SFTP and SCP clients only; the SSH command clients
        /// keep their default.
        /// </summary>
        private TimeSpan operationTimeout;
        /// <summary>
        /// Platform from the constructor; only ListFiles uses it, while the other methods take the
        /// platform as a parameter.
        /// </summary>
        private SimPadPlatformType platformType;
        /// <summary>
        /// Set by Upload and Download to the file currently being transferred.
        /// </summary>
        private string srcfile;
        private string dstfile;
        /// <summary>
        /// Holds the last status passed to RaiseStatusChanged. Upload and Download also set it
        /// directly to Error at their start without raising the event, so it reads Error until a
        /// later event replaces it.
        /// </summary>
        private SimPadServerStatus serverStatus;


        public SimPadUploader(SimPadPlatformType aPlatformType, string host, TimeSpan operationTimeout)
        {
            this.platformType = aPlatformType;
            this.host = host;
            this.operationTimeout = operationTimeout;
        }

        /// <summary>
        /// Arguments are the sender, the new status and a display message. Handlers run
        /// synchronously on whichever thread is running the operation, including SSH.NET callback
        /// threads.
        /// </summary>
        public event Action<object, SimPadServerStatus, string> StatusChanged;
        /// <summary>
        /// Records the status before notifying, so a handler reading ServerStatus already sees the
        /// new value.
        /// </summary>
        private void RaiseStatusChanged(SimPadServerStatus status, string message)
        {
            serverStatus = status;
            if (StatusChanged != null)
                StatusChanged(this, status, message);
        }

        public SimPadServerStatus ServerStatus
        {
            get { return serverStatus; }
        }

        /// <summary>
        /// Returns an unconnected client; the caller must call Connect and is responsible for
        /// disconnecting it.
        /// </summary>
        static ScpClient CreateScpClient(SimPadPlatformType platform, string host)
        {

            var scp = new ScpClient(host, Constants.SimPadUserName(platform), Constants.GetRsaKey(platform));
            Constants.SetupConnection(platform, scp.ConnectionInfo);
            return scp;
        }

        static SshClient CreateSshClient(SimPadPlatformType platform, string host)
        {
            var ssh = new SshClient(host, Constants.SimPadUserName(platform), Constants.GetRsaKey(platform));
            Constants.SetupConnection(platform, ssh.ConnectionInfo);
            return ssh;
        }

        static SftpClient CreateSftpClient(SimPadPlatformType platform, string host)
        {
            var sftp = new SftpClient(host, Constants.SimPadUserName(platform), Constants.GetRsaKey(platform));
            Constants.SetupConnection(platform, sftp.ConnectionInfo);
            return sftp;
        }

        /// <summary>
        /// Wraps a value in single quotes for the remote shell and rewrites each embedded quote as
        /// '\'' (close, escaped quote, reopen). For example, a'b becomes 'a'\''b', and null becomes
        /// ''.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Returns Version 0.0 whenever the host is unreachable, the command fails or the read
        /// exits non-zero, so callers cannot tell a failure from a genuine 0.0.
        /// </summary>
        public static Version GetVersion(SimPadPlatformType platform, string host)
        {
            SshClient ssh = null;

            // LINKBOX and SIMPAD read the older version file path; every other platform, including
            // unknown, reads the newer one.
            bool isClassic = platform == SimPadPlatformType.PT_LINKBOX || platform == SimPadPlatformType.PT_SIMPAD;
        
            try
            {
                ssh = CreateSshClient(platform, host);
                ssh.Connect();

                var command = ssh.RunCommand(isClassic ? "cat /var/lib/vitalsim2/system/system_version" : "cat /opt/simpad/etc/system-version");
                Version version = new Version();
                Log.Info("Version {0} : {1} {2}", host, command.ExitStatus, command.Result);
                if (command.ExitStatus == 0)
                {
                    version = SimPadViewModel.GetVersion(command.Result);
                }
                ssh.Disconnect();
                return version;
            }
            catch (Exception exception)
            {
                Log.Info(exception, "Getting version failed");
                if(ssh != null) ssh.Disconnect();
                return new Version();
            }

        }

        /// <summary>
        /// Tries three sources in turn and returns the first that answers with exit status 0: the
        /// nvram value, then the vs2-vpd file, then the name of the newest update file. Returns an
        /// empty string when all of them fail or when anything throws.
        /// </summary>
        public string GetSerial(SimPadPlatformType platform)
        {
            SshClient ssh = null;

            try
            {
                ssh = CreateSshClient(platform, host);
                ssh.Connect();

                string serialNumber = "";
                string quiet = "-q";

                // Only LINKBOX, SIMPAD and unknown platforms pass -q to nvram.
                if (platform != SimPadPlatformType.PT_LINKBOX && platform != SimPadPlatformType.PT_SIMPAD && platform != SimPadPlatformType.PT_UNKNOWN) 
                    quiet = "";

                string serialCommand = "sudo nvram get " + quiet + " " + "LM_PRODUCT_SERIAL";
                var command = ssh.RunCommand(serialCommand);
                if (command.ExitStatus == 0)
                {
                    serialNumber = command.Result.Trim();
                    ssh.Disconnect();
                    return serialNumber;
                }

                // for older VitalSim software 
                command = ssh.RunCommand("cat /var/lib/vitalsim2/system/vs2-vpd");
                Log.Info("Version {0} : {1} {2}", host, command.ExitStatus, command.Result);
                if (command.ExitStatus == 0)
                {
                    // Splitting on both '=' and newline makes keys and values alternate, so the
                    // entry after the key is its value. For example, "LM_PRODUCT_SERIAL=ABC\n"
                    // becomes ["LM_PRODUCT_SERIAL", "ABC", ""], which gives ABC.
                    string[] lines = command.Result.Split('=', '\n');
                    bool found = false;
                    foreach (string line in lines)
                    {
                        if (found)
                        {
                            serialNumber = line;
                            break;
                        }
                        if (line.CompareTo("LM_PRODUCT_SERIAL") == 0)
                        {
                            found = true;
                        }
                    }
                    // Returns here even when the key was never found, so the update-file fallback
                    // runs only when the vpd file itself cannot be read.
                    ssh.Disconnect();
                    return serialNumber;
                }

                // try to get a serial number from the last used update file
                command = ssh.RunCommand("ls -t /data/SimPad_Update_*.dat");
                serialNumber = "";
                Log.Info("Version {0} : {1} {2}", host, command.ExitStatus, command.Result);
                // ls -t lists the newest file first, so the loop stops at the most recent update
                // file.
                if (command.ExitStatus == 0)
                {
                    string[] lines = command.Result.Split('=', '\n');
                    foreach (string line in lines)
                    {
                        // Requires the prefix after the start of the line, which holds for the
                        // /data/ paths listed.
                        int pos = line.IndexOf("SimPad_Update_");
                        if (pos > 0)
                        {
                            // Takes the text between the prefix and the last dot. For example,
                            // /data/SimPad_Update_123.dat yields 123. A name without a dot makes
                            // Substring throw, and the outer catch then returns "".
                            serialNumber = line.Substring(pos + "SimPad_Update_".Length);
                            serialNumber = serialNumber.Substring(0, serialNumber.LastIndexOf("."));
                            break;
                        }
                    }
                }

                ssh.Disconnect();
                return serialNumber;
            }
            catch (Exception)
            {
                Log.Info("Getting serial failed");
                if (ssh != null) ssh.Disconnect();
                return "";
            }
        }

        /// <summary>
        /// Tries SFTP first, then SCP with the same arguments if SFTP throws at any stage. Only an
        /// SCP failure raises an Error event; a successful upload raises only Progress events from
        /// the transfer callbacks. The platform parameter, not the constructor's platform, selects
        /// the credentials.
        /// </summary>
        public void Upload(SimPadPlatformType platform, string srcfile, string dstfile)
        {
            bool done = false;

            SftpClient sftp = null;
            try
	        {
                Log.Info("Uploading {0} to {1} on host {2}", srcfile, dstfile, host);
                // Filename and size are captured here because the SFTP callback reports only the
                // byte count; SftpUploading rebuilds the SCP-style event from this.
                sftpData = new ScpUploadEventArgs(Path.GetFileName(srcfile), new FileInfo(srcfile).Length, 0);
                serverStatus = SimPadServerStatus.Error;
                lastPercent = 0;
                this.srcfile = srcfile;
                this.dstfile = dstfile;
                
                sftp = CreateSftpClient(platform, host);
                sftp.OperationTimeout = operationTimeout;
                sftp.HostKeyReceived += HostKeyReceived;
                sftp.ErrorOccurred += ErrorOccurred;
                sftp.Connect();
                using (FileStream fs = new FileStream(srcfile, FileMode.Open, FileAccess.Read))
                {
                    // A 128 KiB buffer per SFTP request; SftpUploading receives the cumulative
                    // byte count as the upload proceeds.
                    sftp.BufferSize = 131072;
                    sftp.UploadFile(fs, dstfile, SftpUploading);
                }
                // Waits three seconds before disconnecting, on both the SFTP and the SCP path.
                Thread.Sleep(3000);
                
                Log.Info("Disconnect");
                sftp.Disconnect();
                done = true;
            }
            catch (Exception e)
            {
                // log this but continue with the scp only. Some SimPads may not support sftp
                Log.Info(e, "Upload with sftp failed, will try scp instead.");
                if (sftp != null) sftp.Disconnect();
            }
            // Cleared after the SFTP attempt so that SftpUploading ignores any callback arriving
            // later.
            sftpData = null;

            // done is set only after the SFTP disconnect succeeds, so an exception even after the
            // bytes were sent causes the whole file to be sent again over SCP.
            if(!done)
            {
                ScpClient scp = null;
                try
                {
                    Log.Info("Uploading {0} to {1} on host {2}", srcfile, dstfile, host);
                    serverStatus = SimPadServerStatus.Error;
                    lastPercent = 0;
                    this.srcfile = srcfile;
                    this.dstfile = dstfile;
            
                    scp = CreateScpClient(platform, host);
                    scp.OperationTimeout = operationTimeout;
                    scp.HostKeyReceived += HostKeyReceived;
                    scp.ErrorOccurred += ErrorOccurred;
                    scp.Uploading += Uploading;
                    scp.Connect();
                    scp.Upload(new FileInfo(srcfile), dstfile);
                    Thread.Sleep(3000);
                
                    Log.Info("Disconnect");
                    scp.Disconnect();
                }
                catch (Exception e)
                {
                    Log.Info(e, "Upload failed also with scp.");
                    if (scp != null) scp.Disconnect();
                    // After this, ServerStatus is Error and the exception text is in the message.
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Exception Upload: {0}", e));
                }
            }
        }

        internal void Download(SimPadPlatformType platform, string srcfile, string dstfile)
        {
            var files = new System.Collections.Generic.List<Tuple<string, string>>()
            {
                new Tuple<string, string>(srcfile, dstfile)
            };
            Download(platform, files);
        }

        /// <summary>
        /// Uses a single SCP connection for all pairs, each given as (remote source, local
        /// destination). An exception on one file skips the rest, raises one Error event and
        /// disconnects.
        /// </summary>
        internal void Download(SimPadPlatformType platform, System.Collections.Generic.List<Tuple<string, string> > files)
        {
            ScpClient scp = null;
            try
            {
                Log.Info("Connecting to host {0} for download", host);
                serverStatus = SimPadServerStatus.Error;
                lastPercent = 0;

                scp = CreateScpClient(platform, host);
                scp.OperationTimeout = operationTimeout;
                scp.HostKeyReceived += HostKeyReceived;
                scp.ErrorOccurred += ErrorOccurred;
                scp.Downloading += Downloading;
                scp.Connect();

                // srcfile and dstfile are overwritten for each pair, so after a failure they name
                // the file that failed.
                foreach (var file in files)
                {
                    srcfile = file.Item1;
                    dstfile = file.Item2;
                    Log.Info("Downloading {0} to {1} on host {2}", srcfile, dstfile, host);
                    scp.Download(srcfile, new FileInfo(dstfile));
                }
                Thread.Sleep(3000);

                Log.Info("Disconnect");
                scp.Disconnect();
            }
            catch (Exception e)
            {
                Log.Info(e, "Download failed");
                if (scp != null) scp.Disconnect();
                RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Exception Download: {0}", e));
            }
        }

        /// <summary>
        /// Hooks host-key and error events before Connect, so events raised during the handshake
        /// reach StatusChanged too.
        /// </summary>
        private SshClient ConnectSsh(SimPadPlatformType platform)
        {
            var ssh = CreateSshClient(platform, host);
            ssh.HostKeyReceived += HostKeyReceived;
            ssh.ErrorOccurred += ErrorOccurred;
            ssh.Connect();
            return ssh;
        }

        private void DisconnectSsh(SshClient sshClient)
        {
            // Tolerates null because the catch blocks call this even when ConnectSsh threw before
            // the client was assigned.
            if (sshClient == null) return;
            sshClient.HostKeyReceived -= HostKeyReceived;
            sshClient.ErrorOccurred -= ErrorOccurred;
            sshClient.Disconnect();
        }

        /// <summary>
        /// Sends the script text unchanged and unquoted, so it is interpreted by the remote shell.
        /// Exit status 0 maps to Succeeded and any other status to Error, with the output in the
        /// message.
        /// </summary>
        public void RunScript(SimPadPlatformType platform, string script)
        {
            SshClient ssh = null;
            try
            {
                ssh = ConnectSsh(platform);

                var command = ssh.RunCommand(script);
                if (command.ExitStatus == 0)
                {
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Calling script succeeded {0} {1}", command.ExitStatus, command.Result));
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Calling script failed {0} {1}", command.ExitStatus, command.Result));
                }
                DisconnectSsh(ssh);
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception RunScript", exception);
                Log.Error(exception, "Exception RunScript");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }
        }

        public void GenerateLogFile(SimPadDevice device, string fileName)
        {
            SshClient ssh = null;
            try
            {
                ssh = ConnectSsh(device.Platform);

                // The device's IsPlusPlatform flag chooses between the two sysinfo tools. The file
                // name is shell-quoted and passed as their single argument.
                var command = ssh.RunCommand("sudo " + (device.IsPlusPlatform ? "/opt/simpad/bin/sp-sysinfo" : "/usr/sbin/vs2-sysinfo") + " " + ShellQuote(fileName));
                if (command.ExitStatus == 0)
                {
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Generate log file succeeded {0} {1}", command.ExitStatus, command.Result));
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Generate log file failed {0} {1}", command.ExitStatus, command.Result));
                }
                DisconnectSsh(ssh);
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception PerformUpgrade", exception);
                Log.Error(exception, "Exception PerformUpgrade");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }
        }

        /// <summary>
        /// remoteFilePath is appended directly to the platform's upgrade folder, so it must be a
        /// name relative to that folder. The combined path is quoted as one argument.
        /// </summary>
        public void PerformUpgrade(SimPadPlatformType platform, string remoteFilePath)
        {
            SshClient ssh = null;
            try
            {
                ssh = ConnectSsh(platform);

                // sudo sp-install install /data/17.5.0.113-Release.spu --quiet --detach --logging --nofail --delete
                var command = ssh.RunCommand("sudo " + Constants.SimPadInstallerCommand(platform) + " install " + ShellQuote(Constants.SimPadUpgradeFolder(platform) + remoteFilePath) +
                                             " --quiet --detach --logging --nofail --delete");
                // With --detach, an exit status of 0 may arrive before the installation has
                // finished on the device.
                if (command.ExitStatus == 0)
                {
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Performing upgrade succeeded {0} {1}", command.ExitStatus, command.Result));
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error,  Localization.Translate("Performing upgrade failed {0} {1}", command.ExitStatus, command.Result));
                }
                DisconnectSsh(ssh);
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception PerformUpgrade", exception);
                Log.Error(exception, "Exception PerformUpgrade");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }
        }

        /// <summary>
        /// Disconnects as soon as the service start succeeds, then waits and opens the configurator
        /// web page on port 8080 of the host.
        /// </summary>
        public void StartCanConfigurator(SimPadPlatformType platform)
        {
            SshClient ssh = null;
            try
            {
                ssh = ConnectSsh(platform);

                var command = ssh.RunCommand("sudo systemctl start canconfig");
                if (command.ExitStatus == 0)
                {
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Starting CAN config succeeded {0} {1}", command.ExitStatus, command.Result));
                    DisconnectSsh(ssh);

                    // give web service a while to start
                    Thread.Sleep(5000);

                    string url = "http://" + host + ":8080";
                    try
                    {
                        // If launching the browser executable fails, Succeeded has already been
                        // raised, and an Error event follows it.
                        System.Diagnostics.Process.Start("chrome.exe", url);
                    }
                    catch(Exception)
                    {
                        // Shows a blocking Windows Forms dialog, so this call does not return
                        // until the user closes it.
                        System.Windows.Forms.MessageBox.Show("The CAN config is only tested using Chrome. (" + url + ")", "Chrome not found", System.Windows.Forms.MessageBoxButtons.OK);
                        RaiseStatusChanged(SimPadServerStatus.Error, "Failed to start chrome");
                    }
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Starting CAN config failed {0} {1}", command.ExitStatus, command.Result));
                    DisconnectSsh(ssh);
                }
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception StartCanConfigurator", exception);
                Log.Error(exception, "Exception StartCanConfigurator");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }
        }

        /// <summary>
        /// Writes the given value into the LM_MANIKIN_SERIAL nvram key and, only if that succeeds,
        /// reboots the device over the same connection.
        /// </summary>
        public void QuaviTec(SimPadPlatformType platform, string serialNumber)
        {
            SshClient ssh = null;
            try
            {
                ssh = ConnectSsh(platform);

                string command = "sudo nvram set LM_MANIKIN_SERIAL " + ShellQuote(serialNumber);
                var resultCommand = ssh.RunCommand(command);
                if (resultCommand.ExitStatus == 0)
                {
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Set Zalrevel serial number succeeded {0} {1}", resultCommand.ExitStatus, resultCommand.Result));

                    try
                    {
                        // The reboot can drop the connection before an exit status comes back, so
                        // the catch below treats that as success.
                        resultCommand = ssh.RunCommand("sudo spui reboot");
                        if (resultCommand.ExitStatus == 0)
                        {
                            RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Set Zalrevel serial number reboot succeeded {0} {1}", resultCommand.ExitStatus, resultCommand.Result));
                        }
                        else
                        {
                            RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Set Zalrevel serial number reboot failed {0} {1}", resultCommand.ExitStatus, resultCommand.Result));
                        }
                    }
                    catch (SshConnectionException)
                    {
                        Log.Info("Disconnected during reboot command"); 
                        // Only SshConnectionException is treated this way; any other exception
                        // reaches the outer catch and is reported as an Error.
                        RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("Set Zalrevel serial number reboot succeeded"));
                    }
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Set Zalrevel serial number failed {0} {1}", resultCommand.ExitStatus, resultCommand.Result));
                }
                DisconnectSsh(ssh);
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception set Zalrevel serial number", exception);
                Log.Error(exception, "Exception set Zalrevel serial number");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }
        }

        /// <summary>
        /// Reports only the key length, as a Progress status; the key is not checked here.
        /// </summary>
        private void HostKeyReceived(object sender, HostKeyEventArgs e)
        {
            Log.Info("Host key received", e.KeyLength);
            RaiseStatusChanged(SimPadServerStatus.Progress, Localization.Translate("Host key received {0}", e.KeyLength));
        }

        /// <summary>
        /// Errors raised by SSH.NET during an operation become Error statuses in addition to any
        /// exception the operation itself catches.
        /// </summary>
        private void ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            Log.Info("Error:", e.Exception);
            RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("Error: {0}", e.Exception));
        }

        /// <summary>
        /// Shared by upload and download progress; each Upload and Download starts it at 0.
        /// </summary>
        private int lastPercent;
        /// <summary>
        /// Reports completion when Uploaded equals Size. Otherwise it reports only after progress
        /// advances at least 5 points since the last report. For example, with Size 1000, 47 bytes
        /// rounds to 5%, which is reported, but 90 bytes is 9%, only 4 more, so it is not reported.
        /// </summary>
        private void Uploading(object sender, ScpUploadEventArgs e)
        {
            if (e.Uploaded == e.Size)
            {
                Log.Info("Finished uploading file {0}, total size {1}", e.Filename, e.Size);
                RaiseStatusChanged(SimPadServerStatus.Progress, Localization.Translate("Finished uploading {0}", e.Filename));
            }
            else
            {
                // A zero-size file never reaches this line, because 0 equals 0 and takes the
                // finished branch.
                int percent = (int) Math.Round((100.0*e.Uploaded)/e.Size);
                if (percent - lastPercent >= 5)
                {
                    lastPercent = percent;
                    Log.Info("Uploading file {0}, total size {1}, uploaded: {2}, percent done: {3}%", e.Filename, e.Size, e.Uploaded, percent);
                    RaiseStatusChanged(SimPadServerStatus.Progress, string.Format("Uploading is {0}% done.", percent));
                }
            }
        }

        private ScpUploadEventArgs sftpData;
        /// <summary>
        /// Adapts the SFTP byte-count callback to the SCP progress handler, so both transfer paths
        /// report progress the same way.
        /// </summary>
        private void SftpUploading(ulong uploaded)
        {
            if (sftpData != null)
                Uploading(this, new ScpUploadEventArgs(sftpData.Filename, sftpData.Size, (long) uploaded));
        }

        /// <summary>
        /// Unlike upload, this reports every change of the rounded whole percent, so a large file
        /// can raise up to about 100 progress events.
        /// </summary>
        private void Downloading(object sender, ScpDownloadEventArgs e)
        {
            if (e.Downloaded == e.Size)
            {
                Log.Info("Finished downloading file {0}, total size {1}", e.Filename, e.Size);
                RaiseStatusChanged(SimPadServerStatus.Progress, Localization.Translate("Finished downloading {0}", e.Filename));
            }
            else
            {
                int percent = (int)Math.Round((100.0 * e.Downloaded) / e.Size);
                if (percent != lastPercent)
                {
                    Log.Info("Downloading file {0}, total size {1}, downloaded: {2}, percent done: {3}%", e.Filename, e.Size, e.Downloaded, percent);
                    RaiseStatusChanged(SimPadServerStatus.Progress, string.Format("Downloading is {0}% done.", percent));
                    lastPercent = percent;
                }
            }
        }

        /// <summary>
        /// Returns the full paths printed by remote find, or an empty array if the command fails or
        /// throws; the outcome is also raised through StatusChanged.
        /// </summary>
        internal string[] ListFiles(string folder, string pattern)
        {
            // A name containing a double quote throws ArgumentException before any connection is
            // made; it is outside the try, so it reaches the caller.
            if(folder.Contains("\"") || pattern.Contains("\""))
            {
                throw new ArgumentException();
            }

            SshClient ssh = null;
            string[] files = new string[] { };

            try
            {
                ssh = ConnectSsh(platformType);

                // Note: command line @ SimPad: find /data -name "*.pdf*"
                var command = ssh.RunCommand("find " + ShellQuote(folder) + " -name " + ShellQuote(pattern));
                if (command.ExitStatus == 0)
                {
                    // Splitting on newline with empty entries removed drops the trailing blank
                    // line that find's output ends with.
                    files = command.Result.Split(new string[] {"\n"}, StringSplitOptions.RemoveEmptyEntries);
                    RaiseStatusChanged(SimPadServerStatus.Succeeded, Localization.Translate("ListFiles succeeded {0} {1}", command.ExitStatus, command.Result));
                }
                else
                {
                    RaiseStatusChanged(SimPadServerStatus.Error, Localization.Translate("ListFiles failed {0} {1}", command.ExitStatus, command.Result));
                }
                DisconnectSsh(ssh);
            }
            catch (Exception exception)
            {
                var errorMessage = Localization.Translate("{0}: {1}", "Exception ListFiles", exception);
                Log.Error(exception, "Exception ListFiles");
                DisconnectSsh(ssh);
                RaiseStatusChanged(SimPadServerStatus.Error, errorMessage);
            }

            return files;
        }
    }
}
