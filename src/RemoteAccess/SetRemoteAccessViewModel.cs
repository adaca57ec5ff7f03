/*
 * Sets a remote access password on a manikin at a given address and name, and opens a remote
 * desktop session to it. Start launches two background threads. One polls the device through
 * SimMan for physical verification, disk filter state and installed version. The other refreshes
 * service-user status and browses the network with BonjourResolver to decide whether a simulation
 * is running. Their results go into notifying properties that feed the gates CanSetPassword and
 * IsOpenRemoteAccessEnabled. The set command uses the service-user API for manikins at or above
 * version 8.7.1 and a legacy SimMan path otherwise; Stop clears SimMan and aborts both threads.
 */
using Lleap.Simulator.Update.Common.Services.ServiceUserApiClient;
using Lleap.Ui.Base.Bases.Models;
using Lleap.Ui.Base.Tools;
using MDNSServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lleap.Simulator.Update.Common.Services.ServiceUserApiClient.Models;
using ObbeNor;
using ObbeNor.Properties;

namespace ObbeNor.RemoteAccess
{
    internal class SetRemoteAccessViewModel : WizardStepWithMessage
    {
        /// <summary>
        /// Threshold for the newer path: manikins at or above this version use the service-user API
        /// and must have the disk filter off.
        /// </summary>
        private readonly Version q7Version = new Version(8, 7, 1);

        private readonly IServiceUserApiClient serviceUserApiClient;
        /// <summary>
        /// Null means the status is unknown, either not fetched yet or reported as undeterminable;
        /// the gates below treat null in different ways.
        /// </summary>
        private bool? isServiceUserActive;
        private string _remoteAccessPassword;
        /// <summary>
        /// Created lazily by Start, the set command or the legacy procedure. Stop sets it back to
        /// null, which also ends the poll loop.
        /// </summary>
        private SimMan _simman = null;
        private IPAddress _ip;
        private string _name;
        private Thread _thread;
        private Thread _threadBonjour;
        /// <summary>
        /// Stays null until a version string parses; a later failed parse keeps the previous value.
        /// </summary>
        private Version manikinLleapVersion;

        public IPAddress IP { get { return _ip; } }
        public string Name { get { return _name; } }

        public string IsElevatedText => IsElevated ? Properties.Resources.IsElevated : Properties.Resources.IsNotElevated;
        public string HasPhysicalAccessText => HasPhysicalAccess ? Properties.Resources.HasPhysicalAccess : Properties.Resources.HasNotPhysicalAccess;
        public string IsSimulationNotRunningText =>
            IsSimulationNotRunning ? Properties.Resources.SimulationNotRunningCanSetAccess : Properties.Resources.SimulationRunningCannotSetAccess;
        public string PasswordStrengthText => IsPasswordStrongEnough ? Properties.Resources.PasswordStrengthStrong : Properties.Resources.PasswordStrengthWeak;
        /// <summary>
        /// Null shows NotApplicable, true offers disabling the account and false offers enabling
        /// it.
        /// </summary>
        public string ServiceAccountStatusButtonText =>
            IsServiceUserActive.HasValue ? IsServiceUserActive.Value ? Resources.DisableServiceAccount : Resources.EnableServiceAccount : Resources.NotApplicable;

        public bool IsOpenRemoteAccessEnabled
        {
            get
            {
                // At or above q7Version an active service user is required, and an unknown status
                // (null) counts as inactive; older or unknown manikin versions return true.
                if (IsManikinAboveQ7)
                {
                    return IsServiceUserActive ?? false;
                }
                return true;
            }
        }

        /// <summary>
        /// A null version counts as below the threshold. Example: 8.6.0 gives false, 8.7.1 gives
        /// true.
        /// </summary>
        private bool IsManikinAboveQ7 => ManikinLleapVersion != null && ManikinLleapVersion >= q7Version;

        private Version ManikinLleapVersion
        {
            get => manikinLleapVersion;
            set
            {
                // The setter runs on the poll thread. Every computed property that reads the
                // version is re-notified here.
                manikinLleapVersion = value;
                
                NotifyPropertyChanged(nameof(ManikinLleapVersion));
                NotifyPropertyChanged(nameof(DiskFilterSectionVisibility));
                NotifyPropertyChanged(nameof(IsManikinAboveQ7));
                NotifyPropertyChanged(nameof(FilterStatus));
                NotifyPropertyChanged(nameof(FilterVerification));
                NotifyPropertyChanged(nameof(DiskFilterText));
                
            }
        }

        public bool CanSetPassword
        {
            get
            {
                bool lleapOld = false;
                try
                {
                    Version currentLleapVersion = new Version(
                        UnifiedTools.InstallationManager.Instance.GetInstallation(UnifiedTools.InstallationManager.InstallationEnum.Simulation).Version
                    );

                    if (currentLleapVersion < new Version(7, 3, 0, 0))
                    {
                        lleapOld = true;
                    }
                }
                catch { }

                // Every term must hold. A null service-user status passes the last term; only an
                // explicit false blocks. Example: elevated, physical access, no simulation, filter
                // verified, strong non-empty password and status null give true.
                var remoteAccessOk = IsElevated && HasPhysicalAccess
                            && IsSimulationNotRunning && FilterVerification
                            && !string.IsNullOrEmpty(RemoteAccessPassword)
                            && IsPasswordStrongEnough
                            && (!IsServiceUserActive.HasValue || IsServiceUserActive.Value);

                return remoteAccessOk || lleapOld;
            }
        }
        public bool Test => false;
        public override string Title => Properties.Resources.SetRemoteAccessTitle;

        private string _errorText;
        public string ErrorText
        {
            get => _errorText; 
            set
            {
                // ErrorText also carries progress and success messages (see
                // LegacyRemoteAccessSetProcedure), and CanSetPassword is re-notified on every
                // change.
                _errorText = value;
                NotifyPropertyChanged(nameof(ErrorText));
                NotifyPropertyChanged(nameof(CanSetPassword));
            }
        }

        public bool IsElevated
        {
            // True when the owner SID of the current Windows identity is the built-in
            // Administrators group.
            get => WindowsIdentity.GetCurrent().Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
        }

        private bool _hasPhysicalAccess;
        public bool HasPhysicalAccess
        {
            get => _hasPhysicalAccess;
            set
            {
                // Set by the poll thread on each cycle, and set to false through the dispatcher
                // when a cycle throws.
                _hasPhysicalAccess = value;
                this.NotifyPropertyChanged(() => HasPhysicalAccess);
                this.NotifyPropertyChanged(() => HasPhysicalAccessText);
                this.NotifyPropertyChanged(() => CanSetPassword);
            }
        }

        private bool filterStatus;
        private bool FilterStatus
        {
            get => filterStatus;
            set
            {
                // Holds the last result of SimMan.IsDiskFilterOn; it stays unchanged when that
                // call throws.
                filterStatus = value;
                this.NotifyPropertyChanged(() => FilterStatus);
                this.NotifyPropertyChanged(() => FilterVerification);
                this.NotifyPropertyChanged(() => DiskFilterText);
            }
        }

        /// <summary>
        /// Positive verification based on the situation.
        /// If at least appliance 8.7.1 is on the manikin then filter has to be off
        /// if less then filter has to be on.
        /// </summary>
        public bool FilterVerification
        {
            get
            {
                // Example: manikin 8.7.1 with the filter off gives true; manikin 8.6.0, or an
                // unknown version, with the filter on gives true; any other combination gives
                // false.
                if (IsManikinAboveQ7)
                {
                    return !FilterStatus;
                }

                // Otherwise require the filter to be on.
                return FilterStatus;
            }
        }

        private bool _IsSimulationNotRunning;
        public bool IsSimulationNotRunning
        {
            get { return _IsSimulationNotRunning; }
            set
            {
                // Written by the network browsing thread on every cycle, about every two seconds
                // plus the time of the status refresh.
                _IsSimulationNotRunning = value;
                this.NotifyPropertyChanged(() => IsSimulationNotRunning);
                this.NotifyPropertyChanged(() => IsSimulationNotRunningText);
                this.NotifyPropertyChanged(() => CanSetPassword);
            }
        }
        public SetRemoteAccessViewModel(IPAddress ip, string name)
        {
            // Only stores the target; no network work happens until Start or a command runs. The
            // service-user client is built once from the name and address, and every later call
            // reuses it.
            this._ip = ip;
            this._name = name;
            this.serviceUserApiClient = new ServiceUserApiClient(name, ip);
        }

        public ICommand SetRemoteAccessCommand
        {
            get
            {
                // The async lambda is not awaited by the caller. The finally re-enables the window
                // even when one of the early returns inside the try exits.
                return new RelayCommand(async (x) =>
                {
                    // Cleared first so that the check before the success message can tell whether
                    // this run set an error.
                    ErrorText = string.Empty;
                    SetWindowEnablement(false);
                    try
                    {
                        Version manikinVersion;
                        // Stop clears the SimMan, and the command can still run after that.
                        if (this._simman == null)
                        {
                            this._simman = new SimMan(_ip, Name);
                        }
                        // A version string that does not parse, or one below q7Version, goes to
                        // the legacy SimMan procedure. At or above it, the password goes through
                        // the service-user API.
                        if (Version.TryParse(await this._simman.GetSimSWInstallationVersion(), out manikinVersion) && manikinVersion >= this.q7Version)
                        {
                            bool? serviceUserExists = await this.serviceUserApiClient.GetServiceUserExistenceAsync();
                            // A null answer means existence could not be determined, so the
                            // command stops without creating or changing anything.
                            if (!serviceUserExists.HasValue)
                            {
                                this.ErrorText = Properties.Resources.ServiceUserCannotBeDetermined;
                                return;
                            }

                            if (!serviceUserExists.Value)
                            {
                                // We need to create it.
                                if (!await this.serviceUserApiClient.CreateServiceUserAsync(this.RemoteAccessPassword))
                                {
                                    this.ErrorText = Properties.Resources.ServiceUserCannotBeCreated;
                                    return;
                                }
                            }
                            else
                            {
                                // We need to change it.
                                if (!await this.serviceUserApiClient.ChangeUserServicePasswordAsync(this.RemoteAccessPassword))
                                {
                                    this.ErrorText = Properties.Resources.CouldNotChangePasswordOnServiceUser;
                                    return;
                                }
                            }

                            if (string.IsNullOrEmpty(this.ErrorText))
                            {
                                MessageBox.Show(Properties.Resources.RemoteAccessHasBeenSet, Properties.Resources.Information_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            // Refreshing updates IsServiceUserActive and the gates that depend on
                            // it after the account was created or its password changed.
                            await this.RefreshServiceUserStatusAsync();
                        }
                        else
                        {
                            await this.LegacyRemoteAccessSetProcedure();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one from the version query or the API, ends
                        // with a generic failure text and a log entry.
                        this.ErrorText = Properties.Resources.FailedToSetRemotePass;
                        Log.Error(ex, "Error when trying to set remote access");
                    }
                    finally
                    {
                        SetWindowEnablement(true);
                    }
                });
            }
        }

        public ICommand SetServiceAccountStatusCommand
        {
            get
            {
                return new RelayCommand(async (x) =>
                {
                    this.ErrorText = string.Empty;
                    // With an unknown status there is nothing to toggle, so the command returns
                    // before disabling the window.
                    if (!IsServiceUserStatusDetermined)
                    {
                        return;
                    }
                    SetWindowEnablement(false);
                    try
                    {
                        // Requests the opposite of the current state; a null result and a false
                        // result both count as failure.
                        bool? result = await this.serviceUserApiClient.SetServiceUserStatusAsync(!IsServiceUserActive.Value);
                        if (!result.HasValue || !result.Value)
                        {
                            this.ErrorText = Properties.Resources.ServiceAccountStateCouldNotBeChanged;
                        }
                        else if (result.Value)
                        {
                            MessageBox.Show(Properties.Resources.ServiceUserStateSuccessfullyChanged, Properties.Resources.Information_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        // Refreshes after both success and failure, so the button text follows the
                        // state the device reports.
                        await this.RefreshServiceUserStatusAsync();
                    }
                    catch (Exception ex)
                    {
                        this.ErrorText = Properties.Resources.ServiceAccountStateCouldNotBeChanged;
                        Log.Error(ex, "Error when trying to change the service account state");
                    }
                    finally
                    {
                        // The default argument re-enables the window and restores the arrow
                        // cursor.
                        SetWindowEnablement();
                    }
                });
            }
        }

        public string RemoteAccessPassword { 
            get => _remoteAccessPassword; 
            set 
            {
                // The view pushes every edit here, so the gates and strength text update on each
                // change.
                _remoteAccessPassword = value;
                NotifyPropertyChanged(nameof(CanSetPassword));
                NotifyPropertyChanged(nameof(IsPasswordStrongEnough));
                NotifyPropertyChanged(nameof(PasswordStrengthText));
            }
        }

        public bool? IsServiceUserActive 
        { 
            get => this.isServiceUserActive; 
            set 
            {
                // Written both by the commands and by the network browsing thread on each of its
                // cycles.
                this.isServiceUserActive = value;
                this.NotifyPropertyChanged(nameof(IsServiceUserActive));
                this.NotifyPropertyChanged(nameof(IsServiceUserStatusDetermined));
                this.NotifyPropertyChanged(nameof(ServiceAccountStatusButtonText));
                this.NotifyPropertyChanged(nameof(IsOpenRemoteAccessEnabled));
                this.NotifyPropertyChanged(nameof(CanSetPassword));
            } 
        }

        public bool IsServiceUserStatusDetermined => this.IsServiceUserActive.HasValue;

        /// <summary>
        /// The strength rules live in the service-user client, and the result is recomputed on
        /// every read.
        /// </summary>
        public bool IsPasswordStrongEnough => this.serviceUserApiClient.IsStrongPassword(this.RemoteAccessPassword);

        public Visibility DiskFilterSectionVisibility
        {
            get
            {
                // Hidden only when the manikin is at or above q7Version and its filter is already
                // off. In every other case, including an unknown version, the section stays
                // visible.
                if (ManikinLleapVersion != null && ManikinLleapVersion >= q7Version && FilterVerification)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string DiskFilterText => FilterStatus ? Properties.Resources.FilterIsOn : Properties.Resources.FilterIsOff;

        /// <summary>
        /// Stores credentials for user SimService with cmdkey, launches mstsc against the target,
        /// then removes the stored credentials. Each WaitForExit(5000) returns after at most five
        /// seconds, whether or not the process has exited. Removal runs only when a password was
        /// given, and its failures are ignored.
        /// </summary>
        public static void OpenRemoteAccess(string ipOrHost, string pass = null)
        {
            try
            {
                var fileName = Environment.ExpandEnvironmentVariables("%windir%") + @"\sysnative\cmdkey.exe";
                var process = new Process { StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, FileName = fileName } };
                // Both values go through QuoteArgumentValue so spaces and quotes survive; a null
                // password becomes an empty quoted string.
                process.StartInfo.Arguments = "/add:" + QuoteArgumentValue(ipOrHost) + " /user:SimService /pass:" + QuoteArgumentValue(pass);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit(5000);

                fileName = Environment.ExpandEnvironmentVariables("%windir%") + @"\sysnative\mstsc.exe";
                process = new Process { StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, FileName = fileName, Arguments = "/v:" + QuoteArgumentValue(ipOrHost), WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true } };
                process.Start();
                process.WaitForExit(5000);
            }
            catch (Exception e)
            {
                // A failure is logged, and the credential removal below is still attempted.
                Log.Error(e, "Error");
            }
            // delete stored credentials
            if (pass != null)
            {
                try
                {
                    var fileName = Environment.ExpandEnvironmentVariables("%windir%") + @"\sysnative\cmdkey.exe";
                    var process = new Process { StartInfo = { UseShellExecute = false, RedirectStandardOutput = true, FileName = fileName, Arguments = "/delete:" + QuoteArgumentValue(ipOrHost), WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true } };
                    process.Start();
                    process.WaitForExit(5000);
                }
                catch
                {
                }
            }
        }

        public override void Start(CancellationToken cancellationToken)
        {
            if (_simman == null)
            {
                _simman = new SimMan(_ip, Name);
            }

            // Network browsing loop. Each cycle refreshes service-user status (blocking on the
            // task), browses for two seconds, then decides whether a simulation is running.
            _threadBonjour = new Thread(() =>
            {
                BonjourResolver br = null;
                try
                {
                    bool exit = false;
                    while (!exit)
                    {
                        try
                        {
                            RefreshServiceUserStatusAsync().Wait();
                            if (br == null)
                            {
                                // Created once and reused across cycles; the finally block
                                // disconnects it when the loop ends.
                                br = new BonjourResolver(new List<string> { "_simse._tcp" });
                            }
                            // The service list gathered between Connect and Disconnect, a 2000 ms
                            // window, is read after disconnecting.
                            br.Connect();
                            Thread.Sleep(2000);
                            br.Disconnect();

                            string cid = "";

                            var list = br.GetServiceList();

                            // Only entries with an address equal to this manikin's IP count. If
                            // several match, the last one carrying a cid TXT key wins.
                            foreach (var item in list)
                            {
                                foreach (var adr in item.Value.Addresses)
                                {
                                    if (adr.ToString().Equals(this._ip.ToString()))
                                    {
                                        if (item.Value.TxtDictionary.ContainsKey("cid"))
                                        {
                                            cid = item.Value.TxtDictionary["cid"];
                                        }
                                    }
                                }
                            }

                            // A matching entry with a non-empty cid marks a simulation as running.
                            // No match, or a match without cid, marks it as not running.
                            if (list.Count > 0 && !string.IsNullOrEmpty(cid))
                            {
                                IsSimulationNotRunning = false;
                            }
                            else
                            {
                                IsSimulationNotRunning = true;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Thread.Abort from Stop arrives here. The runtime re-raises the
                            // exception after this catch, and the finally block then disconnects
                            // the resolver.
                            exit = true;
                            Log.Info("Aborting bonjour thread");
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged, and the loop tries again on the next
                            // cycle.
                            Log.Error(ex, "Error in bonjour polling");
                        }
                    }
                }
                finally
                {
                    if (br != null)
                    {
                        Log.Info("Disconnecting bonjour resolver");
                        try
                        {
                            br.Disconnect();
                            br = null;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Error disconnecting bonjour");
                        }
                    }
                    else
                    {
                        Log.Info("No bonjour resolver");
                    }
                }
            });
            _threadBonjour.Start();

            // Device poll loop that reads physical verification, disk filter state and manikin
            // version through SimMan about every 500 ms. It checks _simman on each pass, so Stop
            // clearing it ends the loop.
            _thread = new Thread(async () =>
            {
                bool exit = false;
                while (!exit && _simman != null)
                {
                    bool physicalAccessStatus = false;
                    var manikinLleapVersion = string.Empty;
                    try
                    {
                        // Unlike the two reads below, a failure here skips the rest of the cycle
                        // and goes to the outer catch.
                        physicalAccessStatus = await _simman.CheckPhysicalVerification();

                        try
                        {
                            FilterStatus = await _simman.IsDiskFilterOn();
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Error checking win10 status");
                        }
                        
                        try
                        {
                            manikinLleapVersion = await _simman.GetSimSWInstallationVersion();
                            Version manikinVersion;
                            // A version string that does not parse keeps the value stored earlier
                            // rather than clearing it.
                            ManikinLleapVersion = Version.TryParse(manikinLleapVersion, out manikinVersion) ? manikinVersion : ManikinLleapVersion;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Error checking lleap version on manikin");
                        }


                        // Assigned after the filter and version reads, whose own catches keep a
                        // failure there from blocking this update.
                        HasPhysicalAccess = physicalAccessStatus;
                        
                        Thread.Sleep(500);
                    }
                    catch (ThreadAbortException)
                    {
                        exit = true;
                        Log.Info("Time to exit remote polling thread");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error in poll thread");

                        // Runs on the UI dispatcher and reports physical access as lost when a
                        // poll cycle fails.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            HasPhysicalAccess = false;
                        }));
                    }
                }
                Log.Info("Exit poll thread");
            });
            _thread.Start();
        }

        public override void Stop(StopMethod method)
        {
            try
            {
                // Clearing _simman first makes the poll loop's condition false. The set command
                // and the legacy procedure recreate it if they run afterwards.
                if (_simman != null)
                {
                    _simman = null;
                }
                if (_thread != null)
                {
                    // Abort raises ThreadAbortException in the thread, and each loop handles it on
                    // its exit path.
                    _thread.Abort();
                    _thread = null;
                }

                if (_threadBonjour != null)
                {
                    _threadBonjour.Abort();
                    _threadBonjour = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error when stopping current remoting viewmodel");
            }

            // Runs even when aborting a thread threw, since that exception is caught and logged
            // above.
            base.Stop(method);
        }

        /// <summary>
        /// Quotes one value by Windows command-line rules. Backslashes before a quote are doubled
        /// plus one, backslashes before other characters stay as they are, and trailing ones are
        /// doubled so they don't escape the closing quote. Example: C:\dir\ becomes "C:\dir\\" and
        /// a\"b becomes "a\\\"b"; null or empty gives "".
        /// </summary>
        private static string QuoteArgumentValue(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private async Task RefreshServiceUserStatusAsync()
        {
            // A null result means the status is unknown. This disables the toggle command and
            // makes IsOpenRemoteAccessEnabled false for manikins at or above q7Version.
            this.IsServiceUserActive = await this.serviceUserApiClient.GetServiceUserStatusAsync();
        }

        private void SetWindowEnablement(bool enabled = true)
        {
            // Disables the whole main window and shows a wait cursor across the app while a
            // command runs; the default argument undoes both.
            Application.Current.MainWindow.IsEnabled = enabled;
            Mouse.OverrideCursor = enabled ? Cursors.Arrow : Cursors.Wait;
        }

        private async Task LegacyRemoteAccessSetProcedure()
        {
            // Used for manikins below q7Version or with a version that does not parse. ErrorText
            // first shows a progress message, then the success or failure text based on
            // SimMan.SetRemoteAccess.
            ErrorText = Properties.Resources.SettingRemoteAccess;
            try
            {
                if (_simman == null)
                {
                    _simman = new SimMan(_ip, Name);
                }
                if (await _simman.SetRemoteAccess(_remoteAccessPassword))
                {
                    ErrorText = Properties.Resources.RemotePassSet;
                }
                else
                {
                    ErrorText = Properties.Resources.FailedToSetRemotePass;
                    NotifyPropertyChanged(nameof(CanSetPassword));
                }
            }
            catch (Exception ex)
            {
                ErrorText = Properties.Resources.FailedToSetRemotePass;
                Log.Error(ex, "Error when trying to set remote access");
            }

        }
    }
}
