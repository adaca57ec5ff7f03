/*
 * Wizard step that contacts a simulator found through mDNS and builds the actions offered for it.
 * Start reads the host, port, name and TXT "sec" value from the ManikinInfo source and adds
 * buttons on the UI thread. It then queries the simulator's OS and platform and starts a
 * background thread for status and disk space, which posts admin-only buttons back through the
 * dispatcher. ButtonItems holds the buttons currently offered and HiddenButtonItems those needing
 * admin mode; UpdateButtonLists moves items between them. Choosing Customize or remote access sets
 * a Choice flag and calls Next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Lleap.Common.Abstractions;
using Lleap.Common.Configs;
using Lleap.EventHub.Handler;
using Lleap.EventHub.Handler.Events;
using MDNSServices;
using static Lleap.Common.Logger.Log;

namespace ObbeNor
{
    class HelpFind3GViewModel : WizardStepWithMessage
    {
        /// <summary>
        /// Field behind ManikinInfo and NoManikinInfo; set by the constructor and read by Start to
        /// find the simulator's address.
        /// </summary>
        public ManikinInfo _manikinInfo = null;
	    private bool _isAdminMode = false;
        /// <summary>
        /// Both collections are cleared and refilled by each Start. The contact thread posts its
        /// changes through the dispatcher, so every change to them happens on the UI thread.
        /// </summary>
        public ObservableCollection<ButtonItemInfo> ButtonItems { get; set; }
        public ObservableCollection<ButtonItemInfo> HiddenButtonItems { get; set; }

        public ManikinInfo ManikinInfo { get { return _manikinInfo; } }
        
        /// <summary>
        /// Gets the simulator that we are connected to.
        /// </summary>
        /// <value>
        /// The simulator.
        /// </value>
        public SimMan simMan { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether there is simulator assigned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [no simulator info]; otherwise, <c>false</c>.
        /// </value>
        public bool NoManikinInfo { get { return _manikinInfo == null; } }

        /// <summary>
        /// Toggled by the view's F12 handler. The setter notifies first and then re-sorts the
        /// buttons, so admin-only buttons appear or disappear at once.
        /// </summary>
        public bool IsAdminMode
        {
            get
            {
                return _isAdminMode;
            }
            set
            {
                _isAdminMode = value;
                NotifyPropertyChanged(() => IsAdminMode);
                UpdateButtonLists();
            }
        }

        // Most choices made
        public bool Choice_SetRemoteAccess = false;   // Sets access to remote desktop
        public bool Choice_Customize = false;         // Launches the 3G Customizer
        public bool IsReconnect = false;              // Reconnect to accomplish finish task
        /// <summary>
        /// True on the contact thread while it runs, and cleared in that thread's finally block.
        /// </summary>
        public bool Contacting {
	        get
	        {
		        return _contacting;
	        }
	        set
	        {
		        _contacting = value;
				NotifyPropertyChanged(() => Contacting);
	        }
        }
        /// <summary>
        /// Start resets it to false, and when the mDNS service item is absent sets it to
        /// IsManikinOSAllowed.
        /// </summary>
        public bool IsMissingMDNS
        {
            get
            {
                return _isMissingMDNS;
            }
            set
            {
                _isMissingMDNS = value;
                NotifyPropertyChanged(() => IsMissingMDNS);
            }
        }
        /// <summary>
        /// Defaults to true; Start recomputes it from the OS information and platform each run.
        /// </summary>
        public bool IsManikinOSAllowed
        {
            get
            {
                return _isManikinOSAllowed;
            }
            set
            {
                _isManikinOSAllowed = value;
                this.NotifyPropertyChanged("IsManikinOSAllowed");
            }
        }

        bool _isManikinOSAllowed = true;  // Default to true
        string _win10SOMStatus = "";
        /// <summary>
        /// Thread created by each Start for the slow simulator queries; Stop aborts it and clears
        /// the reference.
        /// </summary>
        Thread _contactThread = null;
        /// <summary>
        /// Static, so the automatic remote-access choice from the /remoteAccessView switch happens
        /// at most once per process, even across new instances of this step.
        /// </summary>
        static bool _haveAutoSelectedRemoteAccess = false;
		bool _contacting;
		bool _isMissingMDNS;


        /// <summary>
        /// A drive counts as low only when its reported free space is strictly below this: 4
        /// percent is low, 5 is not.
        /// </summary>
        const Int32 DiskSpaceConsideredLow = 5;  // Disk space in percent
        /// <summary>
        /// The contact thread only ever sets it to true; Start resets it to false.
        /// </summary>
        public Boolean IsDiskSpaceLow
        {
            get { return isDiskSpaceLow; }
            set { isDiskSpaceLow = value; NotifyPropertyChanged("IsDiskSpaceLow"); }
        }
        private Boolean isDiskSpaceLow = false;

        /// <summary>
        /// True when the OS information mentions win7 or the /simulateWin7 switch is on the command
        /// line; a simulator flagged this way is never treated as an allowed OS.
        /// </summary>
        public Boolean IsWin7
        {
            get { return isWin7; }
            set { this.isWin7 = value; NotifyPropertyChanged("IsWin7"); }
        }
        private Boolean isWin7 = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">The manikin to contact with</param>
        /// <param name="isReconnect">Whether this is to reconnect to finish implementation of a choice</param>
        public HelpFind3GViewModel(ManikinInfo info = null, bool isReconnect = false)
        {
            // A null info is accepted; Start then offers only the network configuration button.
            _manikinInfo = info;
            IsReconnect = isReconnect;
            CanGoBack = true;
            ButtonItems = new ObservableCollection<ButtonItemInfo>();
            HiddenButtonItems = new ObservableCollection<ButtonItemInfo>();

            _isManikinOSAllowed = true;
        }

        public override string Title
        {
            get { return Properties.Resources.Manikin_SimMan3G; }
        }

        /// <summary>
        /// Runs the setup on the dispatcher at Send priority. Because the body awaits the OS and
        /// platform queries, the call can return before the later buttons exist and before the
        /// contact thread starts. Each run first clears the buttons and choices, so calling Start
        /// again rebuilds the list from scratch.
        /// </summary>
        public override void Start(CancellationToken cancellationToken)
        {
            Application.Current.Dispatcher.Invoke(
                async () =>
                {
                    try
                    {
                        this.IsMissingMDNS = false;
                        this.IsDiskSpaceLow = false;
                        IsReadyForNext = false;
                        ButtonItems.Clear();
                        HiddenButtonItems.Clear();
                        Choice_SetRemoteAccess = false;
                        Choice_Customize = false;
                        string ip = "";
                        string name = "";
                        string sec = "";

                        Tuple<IPAddress, MDNSServiceItem> sourceInformation = null;
                        // Without an mDNS tuple as source there is no simulator: ip, name and sec
                        // stay empty.
                        if (_manikinInfo == null || _manikinInfo.Source == null || !(_manikinInfo.Source is Tuple<IPAddress, MDNSServiceItem>))
                        {
                            ip = "";
                            name = "";
                        }
                        else
                        {
                            sourceInformation = _manikinInfo.Source as Tuple<IPAddress, MDNSServiceItem>;
                            // Forms "host", or "host:port" when the mDNS service item is present.
                            // The network configuration launcher and the remote desktop button
                            // split the port off again.
                            ip = sourceInformation.Item1.ToString();
                            if (sourceInformation.Item2 != null)
                            {
                                ip = ip + ":" + sourceInformation.Item2.Port;
                            }
                            Lleap.Common.Logger.Log.Info("Found simulator with LLEAPSimulatorUpdateService at " + ip);
                            name = _manikinInfo.Name;
                            // Taken from the service's TXT record under the key "sec"; empty when
                            // the item, its dictionary or the key is missing.
                            sec = sourceInformation.Item2 != null && sourceInformation.Item2.TxtDictionary != null && sourceInformation.Item2.TxtDictionary.ContainsKey("sec") ? sourceInformation.Item2.TxtDictionary["sec"] : "";
                        }

                        // Added before the early return, so it is the one button offered when no
                        // simulator source is known. The closure uses ip, name and sec as they
                        // stand after the block above.
                        ButtonItems.Add(
                            new ButtonItemInfo(
                                Properties.Resources.Button_Launch3GNetworkConfig,
                                "",
                                new DelegateCommand((o) =>
                                    {
                                        OnLaunch3GNetworkConfig(ip, name, sec);
                                    },
                                    null)));

                        // Without a simulator only what needs none is offered.
                        if (sourceInformation == null)
                        {
                            return;
                        }

                        // The simulator client is built from the advertised address and name. Its
                        // OS information and platform are both awaited before any further button
                        // is added.
                        simMan = new SimMan(sourceInformation?.Item1 ?? IPAddress.Parse(ip), name);
                        String osInfo = await simMan.GetOSInformation();
                        SimMan.PlatformEnum platform = await simMan.GetPlatform();
                        // The OS counts as Win10 when the lowercased OS information contains the
                        // JSON key "image" followed by a colon, or when the platform reports
                        // Win10.
                        Boolean isAllowedWin10_OS = osInfo.ToLower().Contains("\"image\":") || platform == SimMan.PlatformEnum.Win10;
                        IsWin7 = osInfo.ToLower().Contains("win7") || System.Environment.CommandLine.Contains("/simulateWin7");
                        // && binds tighter than ||, so this is true when the OS is neither Win10
                        // nor Win7, or whenever /simulateWinXP is on the command line.
                        Boolean isAllowedWinXP_OS = (!isAllowedWin10_OS) && (!this.IsWin7) || System.Environment.CommandLine.Contains("/simulateWinXP");
                        // The net result is that the OS is allowed only when it is Win10, not also
                        // Win7, and /simulateWinXP is absent. For example, OS text containing both
                        // the image key and win7 ends up not allowed.
                        this.IsManikinOSAllowed = isAllowedWin10_OS;
                        if (isAllowedWinXP_OS || IsWin7)
                        {
                            this.IsManikinOSAllowed = false;
                        }

                        // Without a service item no update-client button is added; only the
                        // missing-mDNS flag is raised, and that only for an allowed OS.
                        if (sourceInformation == null || sourceInformation.Item2 == null)
                        {
                            Lleap.Common.Logger.Log.Info("Simulator is missing MDNS");
                            this.IsMissingMDNS = IsManikinOSAllowed;
                        }
                        else
                        {
                            ButtonItems.Add(
                                new ButtonItemInfo(
                                    Properties.Resources.Button_Launch3GManikinUpdate,
                                    "",
                                    new DelegateCommand((o) =>
                                        {
                                            OnLaunchLLEAPSimulatorUpdateClient(ip, name, sec);
                                        },
                                        null)));

                        }
                        
                        // Customize is offered for every simulator with an mDNS source, whatever
                        // the OS result.
                        ButtonItems.Add(
                            new ButtonItemInfo(
                                Properties.Resources.Button_Customize3G,
                                "",
                                new DelegateCommand((o) =>
                                {
                                    OnLaunchCustomize3G();
                                },
                                null)));
                        
                        this.NotifyPropertyChanged("ButtonItems");

                        // Everything in this thread runs off the UI thread and blocks on the
                        // client's tasks with .Result. Any failure is logged, and the buttons
                        // added so far are kept.
                        _contactThread = new Thread(() =>
                        {
                            try
                            {
                                Lleap.Common.Logger.Log.Info("Trying to contact the 3G");

                                // Simulator may be disconnected, but we can fix it remotely!
                                this.Contacting = true;

                                Lleap.Common.Logger.Log.Info("Platform is " + platform.ToString());

                                // Non-legacy platforms get the SOM status and set-access buttons;
                                // legacy ones get a remote desktop button instead.
                                if (platform != SimMan.PlatformEnum.Legacy)
                                {
                                    try
                                    {
                                        // A failed status query is ignored; the status button
                                        // below is added only when the field holds some text.
                                        _win10SOMStatus = simMan.GetWin10SOMStatus().Result;
                                    }
                                    catch
                                    {
                                    }
                                    // Posted so that HiddenButtonItems changes on the UI thread
                                    // like every other collection change here. BeginInvoke lets
                                    // this thread go on to the disk queries without waiting.
                                    Application.Current.Dispatcher.BeginInvoke(
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                // The button's closure reads the field at click
                                                // time, not the value checked here.
                                                if (!String.IsNullOrEmpty(_win10SOMStatus))
                                                {
                                                    this.HiddenButtonItems.Add(
                                                        new ButtonItemInfo(
                                                            Properties.Resources.Button_ViewSOMStatus,
                                                            Properties.Resources.Button_ViewSOMStatus_Extra,
                                                            new DelegateCommand((o) =>
                                                            {
                                                                OnView3GStatusFile(_win10SOMStatus);
                                                            },
                                                            null),
                                                            requireAdminMode: true));
                                                }
                                                this.HiddenButtonItems.Add(
                                                    new ButtonItemInfo(
                                                        Properties.Resources.Button_Set3GAccess,
                                                        Properties.Resources.Button_Set3GAccess_Extra,
                                                        new DelegateCommand((o) =>
                                                        {
                                                            OnSet3GAccess();
                                                        },
                                                        null),
                                                        requireAdminMode: true));
                                                // New buttons land in HiddenButtonItems first; this
                                                // call moves them into ButtonItems at once when
                                                // admin mode is already on.
                                                UpdateButtonLists();

                                                this.NotifyPropertyChanged("ButtonItems");

                                                // With the /remoteAccessView switch, the first
                                                // non-legacy contact in the process picks remote
                                                // access by itself and advances the wizard.
                                                if (Environment.CommandLine.Contains("/remoteAccessView") && !_haveAutoSelectedRemoteAccess)
                                                {
                                                    _haveAutoSelectedRemoteAccess = true;
                                                    OnSet3GAccess();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Lleap.Common.Logger.Log.Error(ex, "Error adding remote desktop button");
                                            }
                                        }));
                                }
                                else
                                {
                                    Application.Current.Dispatcher.BeginInvoke(
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                // Strips the port, so "host:port" becomes "host" and
                                                // remote desktop is opened with the host alone.
                                                string ipOnly = ip;
                                                if (ipOnly.Contains(":"))
                                                {
                                                    ipOnly = ipOnly.Substring(0, ipOnly.IndexOf(":"));
                                                }
                                                this.HiddenButtonItems.Add(
                                                    new ButtonItemInfo(
                                                        Properties.Resources.Button_RemoteDesktop,
                                                        Properties.Resources.Button_RemoteDesktop_Extra,
                                                        new DelegateCommand((o) =>
                                                        {
                                                            RemoteAccess.SetRemoteAccessViewModel.OpenRemoteAccess(ipOnly);
                                                        },
                                                        null),
                                                        requireAdminMode:true));
                                                UpdateButtonLists();
                                                this.NotifyPropertyChanged("HiddenButtonItems");
                                            }
                                            catch (Exception ex)
                                            {
                                                Lleap.Common.Logger.Log.Error(ex, "Error adding remote desktop button");
                                            }
                                        }));
                                }

                                // A drive query may return null. A null drive never counts as low,
                                // so IsDiskSpaceLow is set when any reported value is below 5
                                // percent; for example, system 40, config null and data 3 sets it.
                                int? systemDriveAvailablePercentage = simMan.GetAvailableDiskSpaceSystemDrivePercentage().Result;
                                int? configDriveAvailablePercentage = simMan.GetAvailableDiskSpaceConfigDrivePercentage().Result;
                                int? dataDriveAvailablePercentage = simMan.GetAvailableDiskSpaceDataDrivePercentage().Result;
                                if (
                                   (systemDriveAvailablePercentage.HasValue && systemDriveAvailablePercentage.Value < DiskSpaceConsideredLow)
                                || (configDriveAvailablePercentage.HasValue && configDriveAvailablePercentage.Value < DiskSpaceConsideredLow)
                                || (dataDriveAvailablePercentage.HasValue && dataDriveAvailablePercentage.Value < DiskSpaceConsideredLow)
                               )
                                {
                                    IsDiskSpaceLow = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Lleap.Common.Logger.Log.Error(ex.ToString());
                                this.NotifyPropertyChanged("ButtonItems");
                            }
                            finally
                            {
                                // Also when Stop aborts the thread.
                                this.Contacting = false;
                            }

                        });

                        _contactThread.Start();
                    }
                    catch (Exception ex)
                    {
                        // Catches failures of the setup and of the awaited OS and platform
                        // queries; errors on the contact thread never reach here.
                        Lleap.Common.Logger.Log.Error(ex.ToString());
                    }
                },
                DispatcherPriority.Send);
        }

        public override void Stop(StopMethod method)
        {
            // Aborts a contact thread that may still be blocked on simulator queries and drops the
            // reference, so a later Stop skips it. The base step is stopped afterwards.
            if (_contactThread != null)
            {
                _contactThread.Abort();
                _contactThread = null;
            }
            base.Stop(method);
        }

        /// <summary>
        /// Shows a message box with the content of the SOM status
        /// </summary>
        /// <param name="fileContent"></param>
        public static void OnView3GStatusFile(string fileContent )
        {
            // Turns JSON-like text into one "key<tabs>: value" row per pair. Null or empty text
            // shows nothing, and any exception is logged rather than shown.
            try
            {
                if (!String.IsNullOrEmpty(fileContent))
                {
                    string content = "";
                    // Splitting on braces and commas flattens any nesting. Every piece holding a
                    // colon becomes a row, and pieces without one, such as bare array items, are
                    // dropped.
                    foreach (string section in fileContent.Split('{'))
                    {
                        if (section.Length > 0)
                        {
                            foreach (string line in section.Split('}'))
                            {
                                if (line.Length > 0)
                                {
                                    foreach (string kvp in line.Split(','))
                                    {
                                        // Quotes are removed and only the first colon splits, so a
                                        // piece like "t":"12:30" becomes key t with value 12:30.
                                        string[] kvpArray = kvp.Replace("\"", "").Split(new[] { ':' }, 2);
                                        if (kvpArray.Length > 1)
                                        {
                                            string spaces = "";
                                            string key = kvpArray[0].Trim();
                                            // The longer the key, the fewer tabs it gets, so
                                            // values roughly line up: a 6-character key gets four
                                            // tabs, a 30-character key three, a 40-character key
                                            // two, and anything over 45 one.
                                            if (key.Length > 45)
                                            {
                                                spaces += "\t";
                                            }
                                            else if (key.Length > 35)
                                            {
                                                spaces += "\t\t";
                                            }
                                            else if (key.Length > 25)
                                            {
                                                spaces += "\t\t\t";
                                            }
                                            else
                                            {
                                                spaces += "\t\t\t\t";
                                            }
                                            content = content + kvpArray[0].Trim() + spaces + ": " + kvpArray[1].Trim() + Environment.NewLine;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Text with no colon-bearing pieces still shows an empty box.
                    MessageBox.Show(content);
                }
            }
            catch (Exception ex)
            {
                Lleap.Common.Logger.Log.Error(ex, "Error showing som status");
            }
        }
        /// <summary>
        /// Handles clicking on Customize 3G
        /// </summary>
        public void OnLaunchCustomize3G()
        {
            // Records the choice for the steps that follow and advances without touching
            // IsReadyForNext.
            Choice_Customize = true;
            Next();
        }
        /// <summary>
        /// Handles clicking on Launch 3G Network Config button
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="name"></param>
        /// <param name="sec"></param>
        public static void OnLaunch3GNetworkConfig(string ip, string name, string sec)
        {
            // Splits ip at its last colon into host and port, so "host:8080" gives /ip=host
            // /port=8080, while a plain host leaves the port empty.
            string port = string.Empty;
            try
            {
                if (ip.Contains(":"))
                {
                    try
                    {
                        port = ip.Substring(ip.LastIndexOf(":")+1);
                        ip = ip.Substring(0, ip.LastIndexOf(":"));
                    }
                    catch
                    {
                    }
                }

                // Candidate install keys for the network configuration tool, each listed in the
                // native and the 32-bit Wow6432Node registry view. They are tried in order, and
                // the first whose Path folder contains the executable is launched.
                string[] paths = new string[]
                {
                    @"SOFTWARE\Zalrevel Medical\Zalrevel 3G Network Configuration",
                    @"SOFTWARE\Wow6432Node\Zalrevel Medical\Zalrevel 3G Network Configuration",
                    @"SOFTWARE\Zalrevel Medical\Zalrevel Network Configuration",
                    @"SOFTWARE\Wow6432Node\Zalrevel Medical\Zalrevel Network Configuration",
                    @"SOFTWARE\Zalrevel Medical\ZalrevelNetConfig",
                    @"SOFTWARE\Wow6432Node\Zalrevel Medical\ZalrevelNetConfig"
                };
                foreach (string path in paths)
                {
                    var registryKey = RegistryAccessor.LocalMachine.OpenSubKey(path, false);
                    if (registryKey != null)
                    {
                        string foundPath = registryKey?.GetValue("Path", null) as string;
                        if (foundPath != null)
                        {
                            foundPath += @"\LaerdalNetConf.exe";
                            if (System.IO.File.Exists(foundPath))
                            {
                                // Name and sec are wrapped in quotes after ToQuotableArgument, so
                                // values with spaces stay one argument each.
                                string arguments = "/close3gconfigtool /ip=" + ip + " /port=" + port + " \"/name=" + ToQuotableArgument(name) + "\" \"/sec=" + ToQuotableArgument(sec) + "\"";
                                Lleap.Common.Logger.Log.Info("Launching 3G Network Config Tool with arguments: " + arguments);
                                System.Diagnostics.Process.Start(foundPath, arguments);
                                break;
                            }
                        }
                    }
                }
                // The main window closes whether or not a tool was found. An exception anywhere
                // earlier in the method is swallowed and skips this close.
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes a value safe to place inside a quoted command line argument.
        /// </summary>
        private static string ToQuotableArgument(string value)
        {
            // Drops double quotes and trailing backslashes, because inside a quoted Windows
            // argument a backslash before the closing quote escapes it; a name ending in a
            // backslash therefore loses it. Null becomes empty.
            return (value ?? "").Replace("\"", "").TrimEnd('\\');
        }

        /// <summary>
        /// Handles clicking on Launch LLEAPSimulatorUpdateService button
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="simulatorName"></param>
        /// <param name="sec"></param>
        private void OnLaunchLLEAPSimulatorUpdateClient(string ip, string simulatorName, string sec)
        {
            try
            {
                bool hasLinkLocalAdapters = NetworkTools.HasLinkLocalAdapters();
                Lleap.Common.Logger.Log.Info("OnLaunchLLEAPSimulatorUpdateClient, hasLinkLocalAdapters = {0}", hasLinkLocalAdapters);

                // Closes this step's connection to the simulator before the update client is
                // started; a failure here or in the launch shows the cannot-contact warning.
                simMan.Close();
                // The ip keeps its port when the mDNS item had one; name and sec are passed as
                // quoted -name: and -sec: arguments.
                StateMachine.StartLLEAPSimulatorUpdateClient(ip, "\"-name:" + ToQuotableArgument(simulatorName) + "\" \"-sec:" + ToQuotableArgument(sec) + "\"");
            }
            catch
            {
                MessageBox.Show(Properties.Resources.WarningCannotContactSimulator);
            }
        }
        /// <summary>
        /// Unlike Customize, this marks the step ready before calling Next; the automatic pick from
        /// /remoteAccessView goes through here too.
        /// </summary>
        private void OnSet3GAccess()
        {
            Choice_SetRemoteAccess = true;
            IsReadyForNext = true;
            Next();
        }
        /// <summary>
        /// Works in two passes, each collecting items first and moving them afterwards, because an
        /// ObservableCollection can't change while it is enumerated. Pass one hides admin-only
        /// buttons when admin mode is off. Pass two shows every hidden button that isn't
        /// admin-only, or all of them in admin mode. Moved buttons go to the end of the target
        /// list, so toggling admin mode can reorder them.
        /// </summary>
        private void UpdateButtonLists()
        {
            try
            {
                List<ButtonItemInfo> buttonsToMove = new List<ButtonItemInfo>();
                foreach (var item in ButtonItems)
                {
                    if (item.RequiresAdminMode && !IsAdminMode)
                    {
                        buttonsToMove.Add(item);
                    }
                }
                foreach (var item in buttonsToMove)
                {
                    this.HiddenButtonItems.Add(item);
                    this.ButtonItems.Remove(item);
                }
                buttonsToMove.Clear();
                foreach (var item in this.HiddenButtonItems)
                {
                    if (!item.RequiresAdminMode || IsAdminMode)
                    {
                        buttonsToMove.Add(item);
                    }
                }
                foreach (var item in buttonsToMove)
                {
                    this.HiddenButtonItems.Remove(item);
                    this.ButtonItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                Lleap.Common.Logger.Log.Error(ex, "Error updating button lists based on admin mode");
            }
        }
    }
}
