/*
 * Wraps a connection to the simulator's update service and exposes its operations as async
 * methods. The constructor first tries the HTTPS API and uses the server time it returns to
 * correct the TOTP service. If that fails, it falls back to .NET Remoting over a TCP channel.
 * Either way, later calls go through the shared client field. Most wrappers catch failures and
 * return a neutral value (false, null or Legacy), while some let exceptions reach the caller.
 */
using Lleap.Common.Logger;
using Lleap.Simulator.Update.Common;
using Lleap.Simulator.Update.Library;
using Lleap.Simulator.Update.Library.APIClients;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading.Tasks;
using System.Windows;

namespace ObbeNor
{
    public class SimMan
    {
        /// <summary>
        /// Set on every construction, including when the remoting path is taken afterwards.
        /// </summary>
        public ServerObjectHttpClient ServerObjectClient { get; private set; }

        /// <summary>
        /// Connection used by every operation; it points at the HTTP client or, after Open, at a
        /// remoting helper around the remote object.
        /// </summary>
        private IServerObjectClient client;

        public enum PlatformEnum
        {
            Legacy,
            Win10,
        }

        /// <summary>
        /// Path of the sound file sent when identification is requested; it is read from app
        /// settings, with a Windows default.
        /// </summary>
        private readonly string identificationSound;
        private UpdateService.ServerObject remObj;
        /// <summary>
        /// Remoting call timeout; SetupRemoting sets it before building the channel, because
        /// RegisterTcpChannel copies it into the channel properties.
        /// </summary>
        private int callTimeout;
        private TcpChannel channel;
        private const string sec = "ss,ba";
        /// <summary>
        /// This name is used to identify this channel to the .Net framework; randomize it to avoid multiple concurrent connections using same channel name
        /// </summary>
        private readonly string ChannelName = "tcp" + Guid.NewGuid().ToString("N");

        public SimMan(IPAddress serverIP, string hostname)
        {
            identificationSound = Tools.GetAppSettingOrDefault("IdentificationSound", "C:\\Windows\\Media\\chimes.wav");

            SetupHttpClient(serverIP, hostname);
            try
            {
                var serverTimeUTC = DateTime.MinValue;
                // Task.Run plus Wait blocks the constructor until the server answers; a failure
                // arrives as an AggregateException, which the catch below handles like any other
                // exception.
                Task.Run<DateTime>(async () => serverTimeUTC = await ServerObjectClient.GetServerTime()).Wait();
                Log.Info($"Successfully connected to HTTPS API. Server time is {serverTimeUTC} UTC. Setting time correction for TOTP service.");
                // TOTP codes depend on the two clocks agreeing, so the local time source is
                // aligned to the server's clock here.
                TotpServiceStatic.SetTimeCorrection(serverTimeUTC);
                client = ServerObjectClient;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to establish connection using API. Trying remoting.");
                // If the remoting check also fails, SetupRemoting throws RemotingException out of
                // the constructor, so no instance is produced when both paths fail.
                SetupRemoting(serverIP);
            }
        }

        private void SetupHttpClient(IPAddress ip, string hostname)
        {
            // Defaults to port 443 when the setting is absent.
            int port = Tools.GetAppSettingOrDefault("LLEAPSUSPort", 443);
            ServerObjectClient = new ServerObjectHttpClient(ip.ToString(),
                                                          hostname,
                                                          port,
                                                          sec,
                                                          (string msg) => Log.Info(msg),
                                                          (string msg) => Log.Error(msg));
            // Assigned here so the client is usable right away; the constructor assigns it again
            // after the time check succeeds.
            client = ServerObjectClient;
        }

        private void SetupRemoting(IPAddress ip)
        {
            int port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            int checkTimeout = Tools.GetAppSettingOrDefault("UpdateServiceConnectionCheckTimeout", 3000);
            callTimeout = Tools.GetAppSettingOrDefault("ManikinUpdateServiceCallTimeout", 20000);

            RegisterTcpChannel(ip, port);

            // ConnectionIsValid returns null on success and the caught exception on failure, so a
            // non-null value means the remote object did not answer.
            if (ConnectionIsValid() != null)
            {
                // The channel is released before throwing, so a failed attempt leaves no channel
                // registered.
                CloseAndUnregisterChannel();
                throw new RemotingException();
            }
        }

        /// <summary>
        /// Probes the remote object with a version call; returns null when no remote object was
        /// opened or when the call works, and otherwise returns the exception.
        /// </summary>
        private Exception ConnectionIsValid()
        {
            if (remObj == null)
            {
                return null;
            }

            try
            {
                // Goes through client, which Open has pointed at the remoting helper, so this
                // tests the remoting path rather than HTTP.
                Task.Run(() => client.GetSOMImageVersion()).Wait();
            }
            catch (Exception ex)
            {
                Log.Info("Unable to establish connection to remote object");
                return ex;
            }

            return null;
        }

        private void RegisterTcpChannel(IPAddress serverIP, int port)
        {
            // ChannelName is unique per instance, so a channel found here can only come from an
            // earlier registration by this object; it is removed first because registering a
            // duplicate name fails.
            IChannel oldChannel = ChannelServices.GetChannel(ChannelName);
            if (oldChannel != null)
            {
                ChannelServices.UnregisterChannel(oldChannel);
            }

            IDictionary channelProperties = new Hashtable();
            channelProperties["name"] = ChannelName;
            channelProperties["timeout"] = callTimeout;
            channel = new TcpChannel(channelProperties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            Open(serverIP, port);
        }

        /// <summary>
        /// A null port falls back to the UpdateServicePort setting (default 9897);
        /// Activator.GetObject only builds a proxy, so nothing is contacted until the first call.
        /// </summary>
        public void Open(IPAddress serverIP, int? port)
        {
            if (false == port.HasValue)
            {
                port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            }

            remObj = (UpdateService.ServerObject)Activator.GetObject(typeof(UpdateService.ServerObject), string.Format("tcp://{0}:{1}/UpdateService", serverIP.ToString(), port));
            client = new UpdateService.ServerObjectHelper(remObj);
        }

        /// <summary>
        /// Never throws; disconnection errors only reach the log.
        /// </summary>
        public void Close()
        {
            try { client.Disconnect(); }
            catch (NotImplementedException) { /* not implemented for other connection types (and that's fine) */ }
            catch (Exception ex) { Log.Error(ex, "Error disconnecting SimMan connection"); }
        }

        public void CloseAndUnregisterChannel()
        {
            Close();
            ChannelServices.UnregisterChannel(channel);
        }

        /// <summary>
        /// IsDiskFilterOn reports false on any failure, so an unreachable simulator looks the same
        /// as a filter that is off.
        /// </summary>
        public async Task<bool> IsDiskFilterOn()
        {
            try
            {
                return await client.IsDiskFilterOn();
            }
            catch { return false; }
        }

        public async Task<string> GetWin10SOMStatus()
        {
            try
            {
                return await client.GetWin10SOMStatus();
            }
            catch { return null; }
        }

        /// <summary>
        /// No catch here: failures reach the caller.
        /// </summary>
        public async Task<bool> CheckPhysicalVerification()
        {
            return await client.CheckPhysicalVerification();
        }

        public async Task<bool> SetRemoteAccess(string pass)
        {
            try
            {
                return await client.SetRemoteAccess(pass);
            }
            catch { return false; }
        }

        /// <summary>
        /// Null means the percentage could not be read; the error is logged first. The config and
        /// data drive variants below behave the same way.
        /// </summary>
        public async Task<int?> GetAvailableDiskSpaceSystemDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceSystemDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<int?> GetAvailableDiskSpaceConfigDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceConfigDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<int?> GetAvailableDiskSpaceDataDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceDataDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<Dictionary<string, string>> GetSimulatorCustomSettings()
        {
            try
            {
                return await client.GetSimulatorCustomSettings();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting custom simulator settings");
                return null;
            }
        }

        /// <summary>
        /// Success only means the call completed; any exception becomes false, without logging.
        /// </summary>
        public async Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map)
        {
            try
            {
                await client.SetSimulatorCustomSettings(map);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The reply must match a member name exactly: "Win10" parses to Win10, while "win10", an
        /// unknown name or a null reply all fall back to Legacy.
        /// </summary>
        public async Task<PlatformEnum> GetPlatform()
        {
            try
            {
                string platform = await client.GetPlatform();
                return (PlatformEnum)Enum.Parse(typeof(PlatformEnum), platform);
            }
            catch
            {
                return PlatformEnum.Legacy;
            }
        }

        /// <summary>
        /// The network setters below have no catch, so callers must handle their failures.
        /// </summary>
        public async Task SetNetworkConfiguration(string computerConfigXML)
        {
            await client.SetNetworkConfiguration(computerConfigXML);
        }

        public void ConnectToWifiProfile(string profile)
        {
            client.ConnectToWifiProfile(profile);
        }

        public async Task SetNetworkEAPUserData(string profile, string xml)
        {
            await client.SetNetworkEAPUserData(profile, xml);
        }

        public async Task<bool> PlayIdentificationSound()
        {
            return await client.PlaySound(identificationSound);
        }

        public async Task<string> GetNetworkConfiguration()
        {
            try
            {
                return await client.GetNetworkConfiguration();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get network configuration from manikin");
                return null;
            }

        }

        public async Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks()
        {
            try
            {
                return await client.GetAvailableWifiNetworks();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get available wifi networks from manikin");
                return null;
            }
        }

        /// <summary>
        /// Only reachability counts: any non-null list, even an empty one, means available, and a
        /// failure returns false.
        /// </summary>
        public async Task<bool> IsWifiAvailable()
        {
            try
            {
                var networks = await client.GetAvailableWifiNetworks();
                Log.Info("IsWifiAvailable returned " + networks);
                return (networks != null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get available wifi networks from manikin");
                return false;
            }
        }

        /// <summary>
        /// The name is escaped for the XML, so characters like &lt; or &amp; stay part of the name.
        /// </summary>
        public async Task<bool> SetManikinName(string manikinName)
        {
            try
            {
                // The name goes into a minimal ComputerConfiguration document that carries only
                // ComputerName, sent through SetNetworkConfiguration; any exception is logged at
                // info level and the method returns false.
                string simmanProfile = string.Format("<?xml version=\"1.0\"?>" +
                                            "<ComputerConfiguration>" +
                                                "<ComputerName>{0}</ComputerName>" +
                                            "</ComputerConfiguration>", System.Security.SecurityElement.Escape(manikinName));

                Log.Info("Applying profile '{0}'", simmanProfile);
                await client.SetNetworkConfiguration(simmanProfile);

                return true;
            }
            catch (Exception ex)
            {
                Log.Info(ex, "Commit and reboot of patient simulator returned with an exception (but this might be normal behavior depending on settings)");
                return false;
            }
        }

        /// <summary>
        /// Returns true in every case, because exceptions from CommitAndReboot are swallowed.
        /// </summary>
        public async Task<bool> CommitAndRestart()
        {
            try
            {
                await client.CommitAndReboot();
            }
            catch (Exception) { } // we don't really care about exceptions from this call, it's probably just a timeout it, since the connection is broken due to the reboot

            return true;
        }

        /// <summary>
        /// Sends the same CommitAndReboot call as CommitAndRestart and likewise returns true in
        /// every case.
        /// </summary>
        public async Task<bool> Restart()
        {
            try
            {
                await client.CommitAndReboot();
            }
            catch (Exception) { } // we don't really care about exceptions from this call, it's probably just a timeout it, since the connection is broken due to the reboot

            return true;
        }

        private const int RunScriptTimeout = 18000;
        /// <summary>
        /// Returns whether the call completed without an exception; the finally block logs the
        /// Result and Error fields in both outcomes.
        /// </summary>
        private async Task<bool> RunScript(string script)
        {
            // Stays empty when the call fails.
            var result = new RunScriptResponseDto();
            try
            {
                result = await client.RunScript(script, RunScriptTimeout);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Running the script on the simulator failed");
                return false;
            }
            finally
            {
                Log.Info("Result = {0}", result.Result);
                Log.Info("Error = {0}", result.Error);
            }
        }

        /// <summary>
        /// Lets the user pick one .bat file, confirm a warning, and run the file's text on the
        /// simulator, then shows a summary box. Cancelling either dialog or failing to read the
        /// file ends the method without running anything.
        /// </summary>
        public async Task BrowseAndApplyScript()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Filter = Localization.Translate("Batch files") + " (*.bat)|*.bat";
            ofd.Multiselect = false;
            ofd.Title = Localization.Translate("Select a batch script to apply to simulator");

            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (true == ofd.ShowDialog())
            {
                var res = MessageBox.Show(Localization.Translate(Properties.Resources.WarningApplyScriptMayCauseFailure), AppTools.ProgramName, MessageBoxButton.OKCancel);
                if (MessageBoxResult.OK != res)
                {
                    return;
                }

                string scriptPath = ofd.FileName;

                Log.Info("Running script on server: {0}", scriptPath);

                string script = null;
                try
                {
                    using (var reader = new StreamReader(scriptPath))
                    {
                        script = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    // A read failure is only logged; no message box is shown in this case.
                    Log.Info(ex, string.Format("Unable to read file {0}", scriptPath));
                    return;
                }

                if (script == null)
                {
                    Log.Info("Unable to open file '{0}'", scriptPath);
                    MessageBox.Show(Localization.Translate("Unable to open file '{0}'", scriptPath));
                    return;
                }

                Log.Info("Running script on server:\n{0}", script);
                bool? ok = null;
                string result = null;
                string error = null;
                ok = await RunScript(script);
                string msg = Localization.Translate("Script was executed on server. See the log for full script output.");
                msg += System.Environment.NewLine + System.Environment.NewLine + Tools.ReplaceNewLines(error);
                msg += System.Environment.NewLine + System.Environment.NewLine + Tools.ReplaceNewLines(result);
                // Caps the message box text; for example, a 1500-character text keeps only its
                // first 1023 characters.
                if (msg.Length > 1024)
                {
                    msg = msg.Substring(0, 1023);
                }

                Log.Info("Ok = {0}", ok);
                Log.Info("Result =\n{0}", result?.Replace("\r\r", "\r"));
                Log.Info("Error =\n{0}", error?.Replace("\r\r", "\r"));

                MessageBox.Show(msg, AppTools.ProgramName);
            }
        }

        public async Task<string> GetOSInformation()
        {
            return await client.GetSOMImageVersion();
        }

        /// <summary>
        /// Static check that needs no connection: IPAddress.Any returns false at once; otherwise it
        /// tests the update-service port with the configured timeout (defaults 9897 and 3000).
        /// </summary>
        public static bool IsManikinPortOpen(IPAddress address)
        {
            if (address.Equals(IPAddress.Any)) { return false; }

            int port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            int timeout = Tools.GetAppSettingOrDefault("UpdateServiceConnectionCheckTimeout", 3000);

            return NetworkTools.IsPortOpen(address, port, timeout);
        }

        public async Task<string> GetSimSWInstallationVersion()
        {
            return await client.GetSimSWInstallationVersion();
        }
    }
}
