/*
 * Drives a wizard step that sets up the device's Wi-Fi. It lists nearby networks seen by the PC's
 * Native Wifi interfaces and lets the user pick a network, type and channel. Connect writes that
 * choice to the device through the VSCom parameter manager and then emits a connect event. Between
 * Start and Stop, Scan and a 10-second scanning timer keep Networks in step with what the PC sees.
 * After Connect, ParameterChanged turns the device's Wi-Fi status or state parameters into
 * ConnectionState, and a 35-second connection timer, reset on each such change, declares failure
 * if nothing settles. Flight mode is read at construction, tracked on state changes and toggled
 * through IsFlightMode; the static RestoredFromFlightMode flag outlives instances and keeps the
 * network fields locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Timers;
using Lleap.Common.Logger;
using Lleap.Ui.Base;
using NativeWifi;
using Tools = ObbeNor.Tools;

namespace ObbeNor
{
    /// <summary>
    /// Wizard step view model. Each instance subscribes to its VSCom parameter and disconnect
    /// events in the constructor, and its timers only run between Start and Stop.
    /// </summary>
    class SimPadWifiViewModel : WizardStepWithMessage
    {
        readonly string title;
        readonly SimPadDevice device;
        readonly string deviceTypeName;
        readonly VSCom vscom;
        bool allowEnterprise;

        /// <summary>
        /// Connection watchdog of 35 s. Connect starts it, and each status or state change restarts
        /// it while it runs. If it elapses, the attempt is marked Failed. A settled result stops
        /// it.
        /// </summary>
        private readonly System.Timers.Timer connectionTimer = new System.Timers.Timer(35000);
        /// <summary>
        /// Rescan period of 10 s. Start and Stop start and stop it under a lock on the timer
        /// itself, and the elapsed handler uses the same lock.
        /// </summary>
        private readonly System.Timers.Timer scanningTimer = new System.Timers.Timer(10000);

        public override string Title
        { get { return title; } }
        /// <summary>
        /// Called by SelectNetwork with an empty string so that whatever holds the password outside
        /// this view model clears it as well. It may be left null, as the call is null-conditional.
        /// </summary>
        public System.Action<string> PasswordSetter { get; set; }

        /// <summary>
        /// Set once in the constructor from the platform flag and the device firmware version.
        /// </summary>
        public bool AllowEnterprise
        {
            get { return allowEnterprise; }
            set
            {
                allowEnterprise = value;
                NotifyPropertyChanged(() => AllowEnterprise);
            }
        }
        
        /// <summary>
        /// Connect and turning flight mode on set Connecting. The timer or a failed status sets
        /// Failed. An activated status after Failed gives FailedAndIsNowUsingFallback.
        /// UnknownResult comes only from SetConnectionState. Turning flight mode off sets
        /// RestoringFromFlightMode, and an activated state later turns it into Succeeded.
        /// </summary>
        public enum ConnectionStateEnum
        {
            Unknown = 0,
            Connecting = 1,
            Failed = 2,
            UnknownResult = 3,
            FailedAndIsNowUsingFallback = 4,
            Succeeded = 5,
            FlightMode = 6,
            RestoringFromFlightMode = 7,
        }

        private WifiNetworkType _currentNetworkType;
        /// <summary>
        /// The constructor adds only the ExternalWifi entry, so the other WifiNetworkType values
        /// are reached through SelectNetwork or code, not this list.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, WifiNetworkType>> _networkTypes = new ObservableCollection<KeyValuePair<string, WifiNetworkType>>();

        public ObservableCollection<KeyValuePair<string, WifiNetworkType>> NetworkTypes
        {
            get { return _networkTypes; }
        }

        /// <summary>
        /// Changing the type recomputes IsAdhoc (anything but ExternalWifi counts as ad hoc) and
        /// re-enables Connect. CustomSimLink loads the channel currently set on the device.
        /// StandardSimLink forces the fixed SimLink SSID.
        /// </summary>
        public WifiNetworkType CurrentNetworkType
        {
            get { return _currentNetworkType; }
            set
            {
                _currentNetworkType = value;
                NotifyPropertyChanged(() => CurrentNetworkType);

                IsAdhoc = _currentNetworkType != WifiNetworkType.ExternalWifi;

                NotifyPropertyChanged(() => IsChannelEnabled);
                NotifyPropertyChanged(() => IsPasswordEnabled);
                NotifyPropertyChanged(() => IsNetworkNameEnabled);
                IsConnectEnabled = true;

                switch (value)
                {
                    case WifiNetworkType.CustomSimLink:
                        // Read the current channel
                        if (device.ParameterVersion != SimPadVersionType.VERSION_LEGACY)
                        {
                            // Non-legacy parameter versions store the channel number directly. A
                            // missing value leaves the channel unchanged.
                            object channelObject = vscom.ParameterManager[VSParameterEnum.BUWiFiChannel];
                            if (channelObject != null)
                            {
                                CurrentNetworkChannel = Convert.ToInt32(channelObject);
                            }
                        }
                        else
                        {
                            object frequencyObject = vscom.ParameterManager[VSParameterEnum.BUWiFiFrequency];
                            if (frequencyObject != null)
                            {
                                // Convert frequency to channel
                                int channel = (Convert.ToInt32(frequencyObject) - 2412) / 5 + 1;
                                if (channel < 1)
                                    channel = 1;
                                else if (channel > 13)
                                    channel = 14;
                                CurrentNetworkChannel = channel;
                            }
                        }
                        break;
                    case WifiNetworkType.StandardSimLink:
                        // The standard type always uses the fixed name, so the user cannot edit it
                        // (IsNetworkNameEnabled is false for this type).
                        NetworkText = AdHocNetworkName;
                        break;
                }
            }
        }

        private ObservableCollection<KeyValuePair<string, int>> _networkChannels = new ObservableCollection<KeyValuePair<string, int>>();
        public ObservableCollection<KeyValuePair<string, int>> NetworkChannels
        {
            get { return _networkChannels; }
        }

        /// <summary>
        /// True when the device reports a non-empty wired IP. It suppresses the flight mode warning
        /// and the automatic Next when flight mode is turned on.
        /// </summary>
        public bool IsConnectedViaCable { get; set; }

        /// <summary>
        /// Static, so it is shared by every instance and persists after this step closes. Start
        /// copies it into IsReadyForNext. While it is true, Connect, the network name and the
        /// network config stay disabled.
        /// </summary>
        public static bool RestoredFromFlightMode { get; set; }

        public bool SupportsFlightMode
        {
            get { return device.ParameterVersion != SimPadVersionType.VERSION_LEGACY; }
        }

        private int _currentNetworkChannel = 1;
        public int CurrentNetworkChannel
        {
            get { return _currentNetworkChannel; }
            set
            {
                _currentNetworkChannel = value;
                NotifyPropertyChanged(() => CurrentNetworkChannel);
                IsConnectEnabled = true;
            }
        }

        /// <summary>
        /// Converts the default authentication algorithm into the label shown in the tooltip, for
        /// example RSNA_PSK gives "WPA2-PSK". Values without a case fall back to the enum name.
        /// </summary>
        static private string GetAuthName(Wlan.Dot11AuthAlgorithm auth)
        {
            switch (auth)
            {
                case Wlan.Dot11AuthAlgorithm.IEEE80211_Open:
                    return "WEP-Open";
                case Wlan.Dot11AuthAlgorithm.IEEE80211_SharedKey:
                    return "WEP-Shared";
                case Wlan.Dot11AuthAlgorithm.WPA:
                    return "WPA";
                case Wlan.Dot11AuthAlgorithm.WPA_None:
                    return "WPA-None";
                case Wlan.Dot11AuthAlgorithm.WPA_PSK:
                    return "WPA-PSK";
                case Wlan.Dot11AuthAlgorithm.RSNA:
                    return "WPA2";
                case Wlan.Dot11AuthAlgorithm.RSNA_PSK:
                    return "WPA2-PSK";
                default:
                    return auth.ToString();
            }
        }

        /// <summary>
        /// Builds the tooltip's radio type list, one label per PHY type, joined with commas. For
        /// example [ERP, HT] gives "802.11g,802.11n", and an empty array gives an empty string.
        /// </summary>
        static private string GetPhyType(Wlan.Dot11PhyType[] phys)
        {
            List<String> names = new List<string>();
            foreach (var phy in phys)
            {
                switch (phy)
                {
                    case Wlan.Dot11PhyType.ERP:
                        names.Add("802.11g");
                        break;
                    case Wlan.Dot11PhyType.OFDM:
                        names.Add("802.11a");
                        break;
                    case Wlan.Dot11PhyType.HRDSSS:
                        names.Add("802.11b");
                        break;
                    case Wlan.Dot11PhyType.HT:
                        names.Add("802.11n");
                        break;
                    case Wlan.Dot11PhyType.VHT:
                        names.Add("802.11ac");
                        break;
                    default:
                        names.Add(phy.ToString());
                        break;
                }
            }

            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Creates the Native Wifi client on first use and caches it in _wlanClient for Scan and
        /// the scanning timer. A constructor failure, such as when no WLAN service is present,
        /// surfaces to those callers' catch blocks.
        /// </summary>
        protected WlanClient GetWlanClient()
        {
            if (_wlanClient == null)
                _wlanClient = new WlanClient();
            return _wlanClient;
        }

        void Scan()
        {
            // The scan runs on the UI dispatcher because Networks is bound to the view and is
            // changed here. The scanning timer calls this from a thread-pool thread while it
            // holds the timer's lock, so the scan is queued and not waited for: Stop takes that
            // lock on the UI thread.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var client = GetWlanClient();
                    var found = new List<SimPadWifiNetworkItem>();

                    foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                    {
                        Wlan.WlanAvailableNetwork[] availableNetworks =
                            wlanIface.GetAvailableNetworkList(0);
                        foreach (Wlan.WlanAvailableNetwork network in availableNetworks)
                        {
                            // Non-Plus platforms hide networks heard only on 5 GHz. A network is
                            // skipped when every BSS entry has a center frequency above 3,000,000
                            // kHz (3 GHz). For example, a network with one entry at 2,437,000 kHz
                            // is kept, and one seen only at 5,180,000 kHz is dropped. A network
                            // with no BSS entries is kept.
                            if (!device.IsPlusPlatform)
                            {
                                var bssList = wlanIface.GetNetworkBssList(network.dot11Ssid, network.dot11BssType,
                                    network.securityEnabled);
                                if (bssList.Length > 0)
                                {
                                    bool onlyFiveGHz = true;
                                    foreach (var bss in bssList)
                                    {
                                        if (bss.chCenterFrequency <= 3000000)
                                        {
                                            onlyFiveGHz = false;
                                            break;
                                        }
                                    }

                                    if (onlyFiveGHz)
                                        continue;
                                }
                            }

                            // A hidden network has an empty SSID. It is shown as the OtherNetwork
                            // label, but the item keeps the empty SSID, which is also the key used
                            // for de-duplication.
                            string ssid = GetStringForSSID(network.dot11Ssid);

                            var conName = ssid;
                            if (string.IsNullOrWhiteSpace(conName))
                            {
                                conName = SimPadWifiNetworkItem.OtherNetwork;
                            }

                            var signalStrength = Localization.Translate("Signal strength: {0} %", network.wlanSignalQuality);
                            string description = signalStrength;
                            string toolTip =
                                Localization.Translate("Name: {0}", conName) + Environment.NewLine +
                                signalStrength + Environment.NewLine +
                                Localization.Translate("Security type: {0}", GetAuthName(network.dot11DefaultAuthAlgorithm)) + Environment.NewLine +
                                Localization.Translate("Radio type: {0}", GetPhyType(network.Dot11PhyTypes));
                            Log.Info("Wifi network {0} : {1} {2}", conName, description, toolTip);
                            // An Independent BSS type means an ad hoc network. Its list
                            // description replaces the signal strength text, which still appears
                            // in the tooltip.
                            var adhoc = network.dot11BssType == Wlan.Dot11BssType.Independent;
                            if (adhoc)
                            {
                                description = Localization.Translate("Adhoc network");
                            }

                            SimPadWifiNetworkItem item = new SimPadWifiNetworkItem(this, ssid, adhoc, conName,
                                description,
                                toolTip, network.wlanSignalQuality);
                            // Items are matched on SSID only, so an SSID reported by several
                            // interfaces or entries is listed once. An item already in the list
                            // keeps the signal strength and description it was first added with.
                            if (!networks.Contains(item, new Tools.LambdaComparer<SimPadWifiNetworkItem>((a, b) => a.Ssid == b.Ssid)))
                            {
                                Log.Info("Added network {0}", item.Name);
                                this.networks.Add(item);
                            }
                            // Every sighting is recorded in found, including ones not added, so
                            // that the removal pass below keeps networks that are still visible.
                            found.Add(item);
                        }
                    }
                    
                    try
                    {
                        // Remove networks that have disappeared
                        for (int i = 0; i < networks.Count; i++)
                        {
                            SimPadWifiNetworkItem item = networks[i];
                            if (!found.Contains(item, new Tools.LambdaComparer<SimPadWifiNetworkItem>((a, b) => a.Ssid == b.Ssid)))
                            {
                                networks.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.ToString());
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the outer scan, including a missing WLAN service or adapter,
                    // is logged at Info level and leaves Networks as it was.
                    Log.Info(e,
                        "Unable to start the Native Wifi service, probably because there is no wireless network card in the computer");
                }
            });
        }

        /// <summary>
        /// The backing list for Networks. Scan changes it in place on the UI dispatcher, while the
        /// Networks setter replaces it and notifies the view.
        /// </summary>
        ObservableCollection<SimPadWifiNetworkItem> networks;
        string originalNetworkText;

        public ObservableCollection<SimPadWifiNetworkItem> Networks
        {
            get { return networks; }
            set
            {
                networks = value;
                NotifyPropertyChanged(() => Networks);
            }
        }

        /// <summary>
        /// Fills the form from a clicked list entry. The OtherNetwork entry clears the name so the
        /// user can type a hidden SSID, and the password is cleared both outside the view model and
        /// in PasswordText. An ad hoc entry whose name exactly matches SimLink (case-sensitive)
        /// selects StandardSimLink, and any other ad hoc entry selects CustomSimLink. The
        /// CurrentNetworkType setter then recomputes IsAdhoc, and for CustomSimLink it loads the
        /// device channel.
        /// </summary>
        public void SelectNetwork(SimPadWifiNetworkItem item)
        {
            NetworkText = item.Name == SimPadWifiNetworkItem.OtherNetwork ? "" : item.Name;
            PasswordSetter?.Invoke("");
            PasswordText = "";
            IsAdhoc = item.IsAdhoc;
            NotifyPropertyChanged(() => IsPasswordEnabled);
            IsConnectEnabled = true;

            if (IsAdhoc)
            {
                if (item.Name.Equals(AdHocNetworkName))
                    CurrentNetworkType = WifiNetworkType.StandardSimLink;
                else
                    CurrentNetworkType = WifiNetworkType.CustomSimLink;
            }
            else
            {
                CurrentNetworkType = WifiNetworkType.ExternalWifi;
            }
        }

        public SimPadWifiViewModel(SimPadDevice device, VSCom vscom)
        {
            // Enterprise login is offered only on the Plus platform with firmware at or above the
            // version shown.
            AllowEnterprise = device.IsPlusPlatform && device.Version >= new Version(7, 1, 2, 45);

            // Created before anything can call Scan, which adds to this collection.
            Networks = new ObservableCollection<SimPadWifiNetworkItem>();

            //Fill the wifi networks types dropdown


            NetworkTypes.Add(new KeyValuePair<string, WifiNetworkType>(Properties.Resources.WifiNetworkType_ExternalWifi, WifiNetworkType.ExternalWifi)); // Local Network via Wifi

            // Adds channels 1 through 11. The loop stops before 12.
            for (int i = 1; i < 12; i++)
            {
                NetworkChannels.Add(new KeyValuePair<string, int>(i.ToString(), i)); // Channel 1 <=> 2412Mhz, etc.     
            }

            connectionTimer.Elapsed += connectionTimer_Elapsed;
            scanningTimer.Elapsed += scanningTimer_Elapsed;

            this.vscom = vscom;
            this.deviceTypeName = device.Type.GetDescription();
            this.title = Localization.Translate("Network configuration for {0}", device.Name);

            this.device = device;
            // The field is assigned directly, bypassing the NetworkText setter, so that loading
            // the device's current SSID does not clear the username or enable Connect. A
            // non-string value gives null.
            networkText = vscom.ParameterManager[VSParameterEnum.BUWiFiSsid] as string;
            originalNetworkText = networkText;

            // Check for flight mode
            try
            {
                // The fields are written directly rather than through IsFlightMode, whose setter
                // would show a warning, write the value to the device and possibly call Next. When
                // BUFlightModeStatus exists, only 0 counts as flight mode here. Otherwise the
                // boolean BUFlightMode parameter is used.
                if (device.ParameterVersion != SimPadVersionType.VERSION_LEGACY)
                {

                    if (vscom.ParameterManager.Contains(VSParameterEnum.BUFlightModeStatus))
                    {
                        // If flightMode status is equal to 0 => we are in flight mode
                        isFlightMode = Convert.ToInt16(vscom.ParameterManager[VSParameterEnum.BUFlightModeStatus]) == 0;
                    }
                    else
                    {
                        isFlightMode = Convert.ToBoolean(vscom.ParameterManager[VSParameterEnum.BUFlightMode]);
                    }

                    if (isFlightMode)
                    {
                        ConnectionState = ConnectionStateEnum.FlightMode;
                    }

                    NotifyPropertyChanged(() => IsFlightMode);
                }
                else
                {
                    isFlightMode = false;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error checking for flight mode");
                // Goes through the property, whose setter does nothing unless isFlightMode had
                // already become true before the exception.
                IsFlightMode = false;
            }

            // Convert.ToString returns an empty string for null, so a missing wired IP reads as
            // not connected by cable instead of throwing.
            IsConnectedViaCable = Convert.ToString(vscom.ParameterManager[VSParameterEnum.BUWiredIp]).Length > 0;

            this.vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;
            this.vscom.ConnectionDisconnected += vscom_ConnectionDisconnected;
        }

        /// <summary>
        /// Runs when 35 s pass without the attempt settling. Failed goes through
        /// SetConnectionState, so it becomes UnknownResult if the user had chosen to proceed from a
        /// different PC network.
        /// </summary>
        void connectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopConnectionTimer();
            SetConnectionState(ConnectionStateEnum.Failed);
            NotifyPropertyChanged(() => ConnectionState);
            NotifyPropertyChanged(() => ConnectionStateText);
        }

        /// <summary>
        /// Wlan interface Scan asks the adapters to refresh their results, so the queued Scan reads
        /// the previous results and the next tick sees the new ones. If anything throws, the timer
        /// stays stopped until Start runs again.
        /// </summary>
        void scanningTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (scanningTimer)
                {
                    // The timer is stopped while the scan is queued and the interfaces are asked
                    // to scan, so that a slow pass cannot overlap the next tick. It is restarted
                    // only after the whole pass succeeds.
                    scanningTimer.Stop();
                    Scan();
                    var client = GetWlanClient();
                    foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                    {
                        wlanIface.Scan();
                    }
                    scanningTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ex.ToString());
            }
        }

        /// <summary>
        /// Resets the state field directly, without SetConnectionState, so ConnectionStateText
        /// becomes empty, then refreshes the bound status properties.
        /// </summary>
        void vscom_ConnectionDisconnected(object sender, EventArgs e)
        {
            _connectionState = ConnectionStateEnum.Unknown;
            NotifyPropertyChanged(() => NetworkStatus);
            NotifyPropertyChanged(() => ConnectionState);
            NotifyPropertyChanged(() => ConnectionStateText);
        }

        /// <summary>
        /// Turns device parameter changes into ConnectionState. BUWiFiStatus and BUWiFiState are
        /// the two status parameters that NetworkStatus chooses between by parameter version. In
        /// both branches the value is read again from ParameterManager rather than from parValue. A
        /// running connection timer is restarted, so the 35 s count starts from the latest change.
        /// </summary>
        void ParameterManager_ParameterChanged(object sender, VSParameterEnum parEnum, object parValue)
        {
            if (parEnum == VSParameterEnum.BUWiFiStatus)
            {
                if (connectionTimer != null && connectionTimer.Enabled)
                {
                    StartConnectionTimer();
                }

                var status = (BUWiFiStatusEnum) Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiStatus]);
                // Only an attempt in progress (Connecting) or one already marked Failed reacts.
                // Any other state ignores the status. Failed followed by activation means the
                // device came up on some network anyway, which is reported as the fallback state.
                switch (_connectionState)
                {
                    case ConnectionStateEnum.Connecting:
                        if (status == BUWiFiStatusEnum.NM_DEVICE_STATE_FAILED)
                        {
                            _connectionState = ConnectionStateEnum.Failed;
                            StopConnectionTimer();
                        }
                        else if (status == BUWiFiStatusEnum.NM_DEVICE_STATE_ACTIVATED)
                        {
                            _connectionState = ConnectionStateEnum.Succeeded;
                            IsReadyForNext = true;
                            StopConnectionTimer();
                        }
                        break;
                    case ConnectionStateEnum.Failed:
                        if (status == BUWiFiStatusEnum.NM_DEVICE_STATE_ACTIVATED)
                        {
                            _connectionState = ConnectionStateEnum.FailedAndIsNowUsingFallback;
                            StopConnectionTimer();
                        }
                        break;
                }

                NotifyPropertyChanged(() => NetworkStatus);
                NotifyPropertyChanged(() => ConnectionState);
                NotifyPropertyChanged(() => ConnectionStateText);
            }
            else if (parEnum == VSParameterEnum.BUWiFiState)
            {
                if (connectionTimer != null && connectionTimer.Enabled)
                {
                    StartConnectionTimer();
                }

                var status = (NetworkStateEnum) Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiState]);
                Log.Info("Status changed {0} : {1}", status.ToString(), _connectionState.ToString());

                if (vscom.ParameterManager.Contains(VSParameterEnum.BUFlightModeStatus))
                {
                    var flightMode = Convert.ToInt16(vscom.ParameterManager[VSParameterEnum.BUFlightModeStatus]);

                    // Here both 6 and 0 count as flight mode, and any other value as off. Without
                    // the status parameter, the boolean BUFlightMode is used. The field is set
                    // directly, so no warning or device write happens.
                    switch (flightMode)
                    {
                        case 6: //NETWORK_DEVICE_STATE_UNMANAGED
                        case 0: //set by driver on flight mode status change OFF
                            isFlightMode = true;
                            break;
                        default:
                            isFlightMode = false;
                            break;
                    }
                }
                else
                {
                    isFlightMode = Convert.ToBoolean(vscom.ParameterManager[VSParameterEnum.BUFlightMode]);
                }

                NotifyPropertyChanged("IsFlightMode");

                // Flight mode overrides any status. The step is marked ready and the watchdog
                // stops.
                if (IsFlightMode)
                {
                    _connectionState = ConnectionStateEnum.FlightMode;
                    IsReadyForNext = true;
                    StopConnectionTimer();
                }
                else
                {
                    switch (_connectionState)
                    {
                        case ConnectionStateEnum.Connecting:
                            if (status == NetworkStateEnum.NETWORK_STATE_FAILED)
                            {
                                _connectionState = ConnectionStateEnum.Failed;
                                StopConnectionTimer();
                            }
                            else if (status == NetworkStateEnum.NETWORK_STATE_ACTIVATED)
                            {
                                _connectionState = ConnectionStateEnum.Succeeded;
                                IsReadyForNext = true;
                                StopConnectionTimer();
                            }

                            break;
                        case ConnectionStateEnum.Failed:
                            if (status == NetworkStateEnum.NETWORK_STATE_ACTIVATED)
                            {
                                _connectionState = ConnectionStateEnum.FailedAndIsNowUsingFallback;
                                StopConnectionTimer();
                            }

                            break;
                        // Turning flight mode off left the state at RestoringFromFlightMode.
                        // Activation completes it, makes the step ready and blocks going back. The
                        // static restored flag is set only for devices without BUFlightModeStatus,
                        // which keeps the network fields locked afterwards.
                        case ConnectionStateEnum.RestoringFromFlightMode:
                            if (status == NetworkStateEnum.NETWORK_STATE_ACTIVATED)
                            {
                                _connectionState = ConnectionStateEnum.Succeeded;
                                StopConnectionTimer();

                                IsReadyForNext = true;
                                if (!vscom.ParameterManager.Contains(VSParameterEnum.BUFlightModeStatus))
                                {
                                    RestoredFromFlightMode = true;
                                }
                                CanGoBack = false;

                                NotifyPropertyChanged(() => IsFlightMode);
                                NotifyPropertyChanged(() => RestoredFromFlightMode);
                                NotifyPropertyChanged(() => IsConnectEnabled);
                                NotifyPropertyChanged(() => IsNetworkNameEnabled);
                                NotifyPropertyChanged(() => IsNetworkConfigEnabled);
                            }

                            break;
                    }
                }

                NotifyPropertyChanged(() => NetworkStatus);
                NotifyPropertyChanged(() => ConnectionState);
                NotifyPropertyChanged(() => ConnectionStateText);
            }
        }

        string networkText;
        /// <summary>
        /// Starts empty, is sent as BUConnectToUsername by Connect, and is cleared whenever
        /// NetworkText changes.
        /// </summary>
        string usernameText = "";
        string passwordText = "";

        public string NetworkText
        {
            get => networkText;
            set
            {
                // Assigning the same SSID again is ignored, so it neither clears the username nor
                // re-enables Connect.
                if (networkText == value) return;

                networkText = value;
                UsernameText = "";
                NotifyPropertyChanged(() => NetworkText);
                IsConnectEnabled = true;
                // IsAdhoc follows the network type, not the list entry, so typing a name keeps the
                // current type's ad hoc setting.
                IsAdhoc = CurrentNetworkType != WifiNetworkType.ExternalWifi;
            }
        }

        public string UsernameText
        {
            get { return usernameText; }
            set
            {
                usernameText = value;
                NotifyPropertyChanged(() => UsernameText);
            }
        }

        public string PasswordText
        {
            get => passwordText;
            set
            {
                // Unchanged values return early. A real edit re-enables Connect after an attempt
                // has disabled it.
                if (passwordText == value) return;

                passwordText = value;
                NotifyPropertyChanged(() => PasswordText);
                IsConnectEnabled = true;
            }
        }

        bool isConnectEnabled;

        /// <summary>
        /// Connect disables this after sending. Editing the SSID, password, type or channel
        /// re-enables it. It always reads false while in flight mode or after a restore, whatever
        /// was stored.
        /// </summary>
        public bool IsConnectEnabled
        {
            get { return isConnectEnabled && !IsFlightMode && !RestoredFromFlightMode; }
            set
            {
                isConnectEnabled = value;
                NotifyPropertyChanged(() => IsConnectEnabled);
            }
        }

        /// <summary>
        /// The fixed SSID of the StandardSimLink type. SelectNetwork compares it case-sensitively,
        /// while Connect compares it ignoring case.
        /// </summary>
        const String AdHocNetworkName = "SimLink";

        /// <summary>
        /// Starts true, but Start sets ExternalWifi, which makes it false before the view is used.
        /// </summary>
        bool isAdhoc = true;
        public bool IsAdhoc
        {
            get => isAdhoc;
            set
            {
                isAdhoc = value;
                NotifyPropertyChanged(() => IsAdhoc);
                NotifyPropertyChanged(() => IsPasswordEnabled);
            }
        }

        bool isFlightMode;
        /// <summary>
        /// The user-facing flight mode toggle. Turning it on without a cable first asks for
        /// confirmation, and Cancel leaves everything unchanged. The new value is written to the
        /// device as BUFlightMode. Turning it on sets Connecting, and without a cable the wizard
        /// moves on at once. Turning it off sets RestoringFromFlightMode until ParameterChanged
        /// sees the state activate.
        /// </summary>
        public bool IsFlightMode
        {
            get => isFlightMode;
            set
            {
                if (value != isFlightMode)
                {
                    if (value && !IsConnectedViaCable)
                    {
                        // Flight mode turned on
                        if (MessageBox.Show(Properties.Resources.FlightModeWarning,
                                Properties.Resources.FlightModeWarningHeader, MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }

                    isFlightMode = value;

                    if (isFlightMode)
                    {
                        ConnectionState = ConnectionStateEnum.Connecting;
                    }
                    else
                    {
                        ConnectionState = ConnectionStateEnum.RestoringFromFlightMode;
                    }

                    NotifyPropertyChanged(() => IsFlightMode);
                    NotifyPropertyChanged(() => IsConnectEnabled);
                    NotifyPropertyChanged(() => IsNetworkNameEnabled);
                    NotifyPropertyChanged(() => IsNetworkConfigEnabled);

                    vscom.ParameterManager.SetOnServer(VSParameterEnum.BUFlightMode, isFlightMode);

                    if (isFlightMode && !IsConnectedViaCable)
                    {
                        // Turn on flight mode, so going to transition through transportmode not ethernet
                        Next();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the field rather than IsFlightMode. The IsFlightMode setter and the flight mode
        /// restore notify it.
        /// </summary>
        public bool IsNetworkConfigEnabled => isFlightMode == false && RestoredFromFlightMode == false;

        public bool IsPasswordEnabled => !IsAdhoc;

        public bool IsChannelEnabled => CurrentNetworkType == WifiNetworkType.CustomSimLink;

        /// <summary>
        /// The SSID can be edited only for ExternalWifi or CustomSimLink, and only outside flight
        /// mode and before any restore.
        /// </summary>
        public bool IsNetworkNameEnabled => CurrentNetworkType != WifiNetworkType.StandardSimLink && !IsFlightMode && !RestoredFromFlightMode;

        /// <summary>
        /// Reads the device value afresh and logs it on each get, which happens every time a change
        /// is notified. Non-legacy devices report BUWiFiState and legacy ones BUWiFiStatus, each
        /// mapped through its own description table.
        /// </summary>
        public string NetworkStatus
        {
            get
            {
                if (device.ParameterVersion != SimPadVersionType.VERSION_LEGACY)
                {
                    // New value
                    int val = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiState]);
                    var enumVal = (NetworkStateEnum) val;
                    var descr = NetworkState.GetDescription(enumVal);
                    Log.Info("Network status changed to {0} {1} : {2}", val, enumVal, descr);
                    return descr;
                }
                else
                {
                    // Old value
                    int val = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiStatus]);
                    var enumVal = (BUWiFiStatusEnum) val;
                    var descr = BUWifiStatus.GetDescription(enumVal);
                    Log.Info("Network status changed to {0} {1} : {2}", val, enumVal, descr);
                    return descr;
                }
            }
        }

        /// <summary>
        /// The state handlers above change this field directly and raise the notifications
        /// themselves. The property setter raises notifications for both the state and its text.
        /// </summary>
        private ConnectionStateEnum _connectionState;
        public ConnectionStateEnum ConnectionState
        {
            get { return _connectionState; }
            set
            {
                _connectionState = value;
                NotifyPropertyChanged(() => ConnectionState);
                NotifyPropertyChanged(() => ConnectionStateText);
            }
        }

        /// <summary>
        /// Maps each state to a localized resource string. Unknown and any value without a case
        /// give an empty string.
        /// </summary>
        public string ConnectionStateText
        {
            get
            {
                switch (ConnectionState)
                {
                    case ConnectionStateEnum.Unknown:
                        return String.Empty;
                    case ConnectionStateEnum.Connecting:
                        return Properties.Resources.ConnectionState_Connecting;
                    case ConnectionStateEnum.Failed:
                        return Properties.Resources.ConnectionState_Failed;
                    case ConnectionStateEnum.UnknownResult:
                        return Properties.Resources.ConnectionState_UnknownResult;
                    case ConnectionStateEnum.Succeeded:
                        return Properties.Resources.ConnectionState_Succeeded;
                    case ConnectionStateEnum.FailedAndIsNowUsingFallback:
                        return Properties.Resources.ConnectionState_FailedAndIsNowUsingFallback;
                    case ConnectionStateEnum.FlightMode:
                        return Properties.Resources.ConnectionState_FlightMode;
                    case ConnectionStateEnum.RestoringFromFlightMode:
                        return Properties.Resources.ConnectionState_RestoringFromFlightMode;
                    default:
                        return string.Empty;
                }

            }
        }

        /// <summary>
        /// Set when the user confirms the different-network warning in
        /// CheckIfClientIsOnSameWifiNetwork. SetConnectionState consumes it once.
        /// </summary>
        private bool userProceededWithoutSameWifi = false;

        /// <summary>
        /// If the attempt fails after the user was warned that the PC may lose contact with the
        /// device, the failure is reported as UnknownResult instead. The flag is cleared, and the
        /// wizard may go forward but not back. Any other state is set unchanged.
        /// </summary>
        internal void SetConnectionState(ConnectionStateEnum state)
        {
            if (state == ConnectionStateEnum.Failed && userProceededWithoutSameWifi)
            {
                ConnectionState = ConnectionStateEnum.UnknownResult;
                userProceededWithoutSameWifi = false;
                IsReadyForNext = true;
                CanGoBack = false;
            }
            else
            {
                ConnectionState = state;
            }
        }

        WlanClient _wlanClient;

        /// <summary>
        /// Sends the form to the device. An ad hoc name that matches a scanned infrastructure
        /// network is refused with a warning before anything changes. Otherwise the watchdog
        /// starts, the state becomes Connecting, Connect is disabled, and the SSID, username,
        /// password, the channel (CustomSimLink only) and the ad hoc flag are written. The connect
        /// event is emitted last, after all of those parameters are set.
        /// </summary>
        void Connect()
        {
            if (IsAdhoc)
            {
                foreach (var network in networks)
                {
                    if (network.Name.Equals(networkText) && !network.IsAdhoc)
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.Warning_AdHoc_SSID_AlreadyExists, Properties.Resources.Warning_AdHoc_Title_SSID_AlreadyExists);
                        return;
                    }
                }
            }

            StartConnectionTimer();

            IsReadyForNext = false;
            ConnectionState = ConnectionStateEnum.Connecting;
            NotifyPropertyChanged(() => NetworkStatus);

            // The comparison ignores case, so a typed "simlink" is sent as "SimLink".
            if (NetworkText.ToUpper() == AdHocNetworkName.ToUpper())
            {
                // When user tried to switch network type away from limited types, then back,
                // SSID will be cleared, which must be avoided 
                NetworkText = AdHocNetworkName;
            }

            originalNetworkText = networkText;

            IsConnectEnabled = false;

            vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToSsid, networkText);
            vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToUsername, usernameText);
            vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToPassword, passwordText);

            if(CurrentNetworkType == WifiNetworkType.CustomSimLink)
                vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToChannel, CurrentNetworkChannel);

            // For newer firmware, this indicates whether we are trying to connect to a cell phone network or a wireless network
            vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToAdhoc, isAdhoc);

            vscom.ParameterManager.EmitEventToServer(VSParameterEnum.BUEventConnectToWiFi);
        }

        /// <summary>
        /// A new command is created on each get. It connects only if the PC's own Wi-Fi check
        /// passes or the user confirms the warning.
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                return new DelegateCommand((o) =>
                {
                    if (CheckIfClientIsOnSameWifiNetwork())
                    {
                        Connect();
                    }

                }, null);
            }
        }

        /// <summary>
        /// Sets the step up for display. Selecting ExternalWifi resets the ad hoc flag and enables
        /// Connect. Readiness for Next is carried over from a previous restore. One scan runs at
        /// once, and the timer then repeats it every 10 s.
        /// </summary>
        public override void Start(CancellationToken token)
        {
            CanGoBack = true;

            CurrentNetworkType = WifiNetworkType.ExternalWifi;

            IsReadyForNext = RestoredFromFlightMode;

            Scan();

            this.SetMessage(MessageEnum.Message, Localization.Translate("Connect Simulator to WiFi network:"));

            lock (scanningTimer)
            {
                scanningTimer.Start();
            }
        }

        /// <summary>
        /// The scanning timer is stopped under the same lock as its handler. Only leaving by Next
        /// disconnects VSCom, before the base class finishes stopping.
        /// </summary>
        public override void Stop(StopMethod stopMethod)
        {
            lock (scanningTimer)
            {
                scanningTimer.Stop();
            }

            if (StopMethod.Next == stopMethod)
            {
                // Disconnect so we can reconnect to new wifi network
                vscom.Disconnect();
            }

            base.Stop(stopMethod);
        }

        /// <summary>
        /// Stopping before starting makes the full 35 s count again from now, even if the timer was
        /// already running.
        /// </summary>
        private void StartConnectionTimer()
        {

            StopConnectionTimer();

            connectionTimer.Start();
        }

        private void StopConnectionTimer()
        {
            connectionTimer.Stop();
        }

        /// <summary>
        /// Decodes only the first SSIDLength bytes as ASCII. Bytes outside ASCII come out as '?'.
        /// </summary>
        private static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int) ssid.SSIDLength);
        }

        /// <summary>
        /// ExternalWifi is an existing infrastructure network. The two SimLink types are ad hoc,
        /// one with the fixed SimLink SSID and one with a custom name and channel.
        /// </summary>
        public enum WifiNetworkType {
            ExternalWifi=0,
            StandardSimLink=1,
            CustomSimLink=2,
        }

        /// <summary>
        /// Returns true without asking when every PC Wi-Fi interface is disconnected or
        /// disconnecting (including when there are none), or when a connected interface's profile
        /// name equals the SSID being set. Otherwise it shows the warning and returns whether OK
        /// was pressed, storing that for SetConnectionState. A Win32Exception is logged and treated
        /// as no conflict. A fresh WlanClient is used instead of the cached one.
        /// </summary>
        private bool CheckIfClientIsOnSameWifiNetwork()
        {
            var wlanClient = new WlanClient();

            try
            {
                if (!wlanClient.Interfaces.All(inter =>
                        inter.InterfaceState == Wlan.WlanInterfaceState.Disconnected ||
                        inter.InterfaceState == Wlan.WlanInterfaceState.Disconnecting) &&
                    !wlanClient.Interfaces.Any(inter =>
                        inter.InterfaceState == Wlan.WlanInterfaceState.Connected &&
                        inter.CurrentConnection.profileName == networkText))
                {
                    var result = MessageBox.Show(
                        "You are currently connected to WiFi network(s) that is not the same as the one you are trying to set up on the manikin. By continuing, the manikin may connect to Wi-Fi successfully, but you will be disconnected from it unless you are on the same Wi-Fi network or connected to the manikin via cable. Do you want to continue?",
                        "Warning",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation);
                    userProceededWithoutSameWifi = (result == MessageBoxResult.OK);
                    return result == MessageBoxResult.OK;
                }
            }
            catch (Win32Exception ex)
            {
                Log.Error(ex, "Error occurred during CheckIfClientIsOnSameWifiNetwork");
            }

            return true;
        }
    }
}
