/*
 * Drives the wizard step where the user picks how to update a SimPad or LinkBox: install a local
 * package, download one, take one from USB, pick a custom file, or upgrade the ShockLink module.
 * Start creates or reuses a ShockLinkUpgrader, whose callbacks feed the ShockLink properties.
 * CheckVersions then compares the installed package and any online offer with the device version
 * to set CanUpgrade, CanDownload and the details text. The dialogs and the file picker all end by
 * refreshing these values. Stop tears down the upgrader unless the user went back or chose
 * ShockLink.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Windows.Forms;
using ObbeNor.SimPad.Download;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Constants = ObbeNor.Constants;
using MessageBox = System.Windows.MessageBox;


namespace ObbeNor
{
    class SimPadUpgradeChoiceViewModel : WizardStep
    {
        /// <summary>
        /// Both flags start true and stay so until CheckVersions recalculates them.
        /// </summary>
        private bool _canUpgrade = true;
        private bool _canDownload = true;
        private string _detailsText = "";
        private string _shockLinkVersion = "";
        private string _shockLinkUpdateVersion = "";
        readonly LleapEventHubHandlerService _lleapEventHubHandlerService;
        /// <summary>
        /// Set by the two upgrade commands; Stop keeps the ShockLink upgrader and connection alive
        /// when the value is UpgradeShockLink.
        /// </summary>
        public enum UpgradeChoiceEnum { UpgradeFirmware, UpgradeShockLink };
        public UpgradeChoiceEnum UpgradeChoice = UpgradeChoiceEnum.UpgradeFirmware;
        public SimPadDevice SimPadDevice { get; set; }
        public Version InstallerVersion { get; set; }
        public Version DeviceVersion { get; set; }
        public Version DownloadVersion { get; set; }
        public string UpgradeFile { get; set; }
        public bool IsCustomUpgradeEnabled
        {
            get
            {
                // An ordinal, case-sensitive substring test on the whole command line, so the
                // switch matches anywhere, even inside another argument.
                return Environment.CommandLine.Contains("/allowcustomspu");
            }
        }

        public bool CanUpgrade { get { return _canUpgrade; } set { 
            _canUpgrade = value;
            this.NotifyPropertyChanged(() => CanUpgrade);
        } }
        public bool CanDownload
        {
            get
            {
                return _canDownload;
            }
            set
            {
                _canDownload = value;
                this.NotifyPropertyChanged(() => CanDownload);
            }
        
        }

        public SimPadUpgradeChoiceViewModel(SimPadViewModel model, LleapEventHubHandlerService lleapEventHubHandlerService)
        {
            _lleapEventHubHandlerService = lleapEventHubHandlerService;
            this.SimPadDevice = model.SimPadDevice;
            InstallerVersion = model.InstallerVersion;
            DeviceVersion = model.DeviceVersion;
            UpgradeFile = model.UpgradeFile;
        }

        bool _isInitialized =false;
        public bool IsInitialized{
            get
            {
                return _isInitialized;
            }set
            {
                _isInitialized = value;
                this.NotifyPropertyChanged(() => IsInitialized);
            }
        }

        /// <summary>
        /// Each command getter builds a new DelegateCommand on every read; all of them can always
        /// execute except SelectCustomCommand.
        /// </summary>
        public ICommand UpgradeCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    IsReadyForNext = true;
                    // The choice is recorded before Next so that it is already in place when the
                    // wizard moves on and Stop reads it.
                    this.UpgradeChoice = UpgradeChoiceEnum.UpgradeFirmware;
                    this.Next();
                },
                    (o) =>
                    {
                        return true;
                    });
            }
        }

        public ICommand DownloadCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    DoDownload();
                },
                    (o) =>
                    {
                        return true;
                    });
            }
        }

        public ICommand USBCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    DoUSB();
                },
                    (o) =>
                    {
                        return true;
                    });
            }
        }

        public ICommand UpgradeShockLinkCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    IsReadyForNext = true;
                    // Choosing ShockLink makes Stop skip the upgrader teardown and the App.VSCom
                    // disconnect.
                    this.UpgradeChoice = UpgradeChoiceEnum.UpgradeShockLink;
                    this.Next();
                },
                    (o) =>
                    {
                        return true;
                    });
            }
        }

        public ICommand SelectCustomCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                    // DefaultExt gets the Plus2 extension with a leading asterisk, while the check
                    // below accepts the extensions of all three platforms.
                    dlg.DefaultExt = "*" + Constants.GetUpdateFileExtension(SimPadPlatformType.PT_LINKBOX_PLUS2);
                    dlg.Title = Properties.Resources.SelectCustomUpgradeTitle;
                    var result = dlg.ShowDialog();
                    if (result == true)
                    {
                        // Case-insensitive test against the LinkBox, Plus and Plus2 extensions;
                        // any other file is rejected with a message and no state changes.
                        if (!(dlg.FileName.EndsWith(Constants.GetUpdateFileExtension(SimPadPlatformType.PT_LINKBOX_PLUS2), StringComparison.InvariantCultureIgnoreCase) || 
                            dlg.FileName.EndsWith(Constants.GetUpdateFileExtension(SimPadPlatformType.PT_LINKBOX_PLUS), StringComparison.InvariantCultureIgnoreCase) ||
                            dlg.FileName.EndsWith(Constants.GetUpdateFileExtension(SimPadPlatformType.PT_LINKBOX), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            MessageBox.Show(Properties.Resources.MustBeValidSPUFile);
                            return;
                        }
                        this.UpgradeFile = dlg.FileName;
                        // The version comes from the file itself, and CanUpgrade is forced true
                        // without comparing it to DeviceVersion, so an older or equal version is
                        // also accepted.
                        this.InstallerVersion = SpuFileHelper.ExtractSPUVersion(this.UpgradeFile);
                        this.CanUpgrade = true;
                        this.NotifyPropertyChanged(() => InstallerVersion);
                        this.NotifyPropertyChanged(() => UpgradeText);
                        this.NotifyPropertyChanged(() => UpgradeFile);
                        UpdateVersionText();
                        // The platform check only warns; the selected file stays chosen even when
                        // it mismatches.
                        VerifyCustomFile(this.UpgradeFile);
                    }
                },
                    (o) =>
                    {
                        return IsCustomUpgradeEnabled;
                    });
            }
        }

        /// <summary>
        /// Verifies if the custom file chosen matches the platform
        /// </summary>
        private void VerifyCustomFile(String filename)
        {
            // The prefixes are tested on the file name alone, ignoring the folder and letter case.
            var isNormalFile = System.IO.Path.GetFileName(filename).StartsWith(Constants.DOWNLOADED_SPU_PREFIX_PLUS, StringComparison.InvariantCultureIgnoreCase);
            var isPlus2File = System.IO.Path.GetFileName(filename).StartsWith(Constants.DOWNLOADED_SPU_PREFIX_PLUS2, StringComparison.InvariantCultureIgnoreCase);
            // Warns when a Plus2 device gets a file with the Plus prefix, or when a Plus device
            // that is not Plus2 gets a Plus2 file; names with neither prefix never warn.
            if (((this.SimPadDevice.IsPlus2Platform) && (isNormalFile)) || ((this.SimPadDevice.IsPlusPlatform && !this.SimPadDevice.IsPlus2Platform) && (isPlus2File)))
            {
                MessageBox.Show(Properties.Resources.WarningVerifyPlatformForCustomFile);
            }
        }

        public string LinkboxVersionText
        {
            get
            {
                // Only the three SimPad platforms use the SimPad wording; every other platform
                // gets the LinkBox wording.
                if (this.SimPadDevice.Platform == SimPadPlatformType.PT_SIMPAD
                || this.SimPadDevice.Platform == SimPadPlatformType.PT_SIMPAD_PLUS
                || this.SimPadDevice.Platform == SimPadPlatformType.PT_SIMPAD_PLUS2)
                { return string.Format(Properties.Resources.SimPadVersionIsFormat, this.DeviceVersion); }
                else { return string.Format(Properties.Resources.LinkBoxVersionIsFormat, this.DeviceVersion); }
            }
        }

        public string UpgradeText
        {
            get
            {
                // When the package carries no usable version, the text names the file instead of a
                // version number.
                if (SpuFileHelper.IsUndefinedVersion(this.InstallerVersion))
                {
                    return string.Format(Properties.Resources.UpgradeFirmwareNoVersionFormat, System.IO.Path.GetFileName(this.UpgradeFile));
                }
                else
                {
                    return string.Format(Properties.Resources.UpgradeFirmwareFormat, this.InstallerVersion);
                }
                
            }
        }

        public string DownloadText
        {
            get
            {
                return string.Format(Properties.Resources.DownloadFirmwareFormat, this.DownloadVersion);
            }
        }

        public string DetailsText
        {
            get
            {
                return _detailsText;
            }
            set
            {
                _detailsText = value;
                this.NotifyPropertyChanged(() => DetailsText);
            }
        }

        private bool _linkboxHasShocklink = false;
        public bool LinkboxHasShockLink
        {
            get
            {
                return _linkboxHasShocklink;
            }
            set
            {
                _linkboxHasShocklink = value;
                this.NotifyPropertyChanged(() => LinkboxHasShockLink);
            }
        }

        /// <summary>
        /// ShockLink can be upgraded only when a module reported a version and the unit offers an
        /// update that differs from it. Any difference counts, so an older offered version also qualifies.
        /// </summary>
        public bool LinkboxCanUpgradeShockLink
        {
            get
            {
                return (LinkboxHasShockLink && !String.IsNullOrEmpty(_shockLinkUpdateVersion) && (_shockLinkUpdateVersion != _shockLinkVersion));
            }
        }
        public string ShockLinkVersion{
            get
            {
                return _shockLinkVersion;
            }
            set
            {
                // A new reported version also refreshes the display text and
                // LinkboxCanUpgradeShockLink, which depends on both version fields.
                _shockLinkVersion = value;
                this.NotifyPropertyChanged(() => ShockLinkVersion);
                this.NotifyPropertyChanged(() => ShocklinkVersionText);
                this.NotifyPropertyChanged(() => LinkboxCanUpgradeShockLink);
            }
        }

        public string ShockLinkUpdateVersion
        {
            get
            {
                return _shockLinkUpdateVersion;
            }
            set
            {
                _shockLinkUpdateVersion = value;
                this.NotifyPropertyChanged(() => ShockLinkUpdateVersion);
                this.NotifyPropertyChanged(() => UpgradeShocklinkText);
                this.NotifyPropertyChanged(() => LinkboxCanUpgradeShockLink);
            }
        }

        public string UpgradeShocklinkText
        {
            get
            {
                return(string.Format(Properties.Resources.UpgradeShockLinkFirmwareFormat, ShockLinkUpdateVersion));
            }
        }

        public string ShocklinkVersionText
        {
            get
            {
                return (string.Format(Properties.Resources.ShockLinkVersionTextFormat, ShockLinkVersion));
            }
        }

        public override string Title
        {
            get { return ObbeNor.Properties.Resources.Title_UpgradeChoice; }
        }
        /// <summary>
        /// Public so it can be set before Start; Start creates one on App.VSCom only when none is
        /// set, and later Start calls reuse the same instance.
        /// </summary>
        public ShockLinkUpgrader ShockUpgrader;
        public override void Start(CancellationToken cancellationToken)
        {
            // Back is disabled and Next is blocked until the user runs one of the upgrade
            // commands.
            this.CanGoBack = false;
            this.IsReadyForNext = false;
            try
            {
                if (ShockUpgrader == null) { ShockUpgrader = new ShockLinkUpgrader(App.VSCom); }
                // The handlers are added on every Start but removed only in the teardown branch of
                // Stop.
                ShockUpgrader.SubscribeVersionChanged(ShockLinkVersionChanged);
                ShockUpgrader.SubscribeUpdateVersionChanged(ShockLinkUpdateVersionChanged);
                ShockUpgrader.Start();
            }
                catch(Exception ex) { Log.Error(ex, "Error while initializing ShockUpgrader"); }
            // A failure to set up the upgrader is only logged, and the firmware version checks
            // still run.
            CheckVersions();
        }


        public override void Stop(StopMethod method)
        {
            // Going back, or having chosen the ShockLink upgrade, leaves the upgrader running, its
            // handlers subscribed and App.VSCom connected; any other stop shuts all of these down.
            if ((method != StopMethod.Back)&&(this.UpgradeChoice != UpgradeChoiceEnum.UpgradeShockLink))
            {
                ShockUpgrader?.Stop();
                ShockUpgrader?.UnsubscribeVersionChanged(ShockLinkVersionChanged);
                ShockUpgrader?.UnsubscribeUpdateVersionChanged(ShockLinkUpdateVersionChanged);
                App.VSCom.Disconnect();
            }
            base.Stop(method);
        }

        /// <summary>
        /// Set when the online query throws; UpdateVersionText then appends the no-internet note.
        /// </summary>
        bool _failedToGetAvailableUpdate;
        /// <summary>
        /// Last offer returned by the online query; if a later query throws, the earlier offer is
        /// kept.
        /// </summary>
        ObbeNor.SimPad.Download.SimPadMissingImageViewmodel.AvailableUpdate _availableUpdate = null;

        public void ShockLinkVersionChanged(String version)
        {
            ShockLinkVersion = version;
            // A null or empty version means no ShockLink module was reported.
            LinkboxHasShockLink = !String.IsNullOrEmpty(version);
        }

        public void ShockLinkUpdateVersionChanged(String version)
        {
            ShockLinkUpdateVersion = version;
        }


        /// <summary>
        /// Recomputes every version-dependent value. It reads the installed package for the
        /// platform and queries the online offer for the platform group. It then sets CanUpgrade,
        /// CanDownload, DownloadVersion, the texts and IsInitialized.
        /// </summary>
        private void CheckVersions()
        {
            string upgradefile;
            Version installerVersion;
            if (!SimPadUSBViewModel.InstallerSimPadVersion(this.SimPadDevice.Platform, out installerVersion, out upgradefile))
            {
                this.InstallerVersion = null;
                this.CanUpgrade = false;
                this.UpdateVersionText();
            }
 
            InstallerVersion = installerVersion;
            UpgradeFile = upgradefile;
            // Example: a package at 2.1.0 on a device at 2.0.5 gives true, and an equal or older
            // package gives false.
            CanUpgrade = InstallerVersion > DeviceVersion;
            
            try
            {
                _failedToGetAvailableUpdate = false;

                Log.Info("Check for available updates");
                Log.Info(string.Format("Platform {0}", this.SimPadDevice?.Platform));
                
                    _availableUpdate = SimPadMissingImageViewmodel.GetAvailableDownloadVersion(Constants.GetPlatformGroup(this.SimPadDevice.Platform));
            }

            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available update");
                _failedToGetAvailableUpdate = true;
            }

            // A download is offered only when the online version is newer than the device and, if
            // a package is installed, newer than the package too. Example: device 2.0, package 2.1
            // and online 2.2 give true, but online 2.1 gives false.
            CanDownload = (_availableUpdate != null && Version.Parse(_availableUpdate.UpdateData.version) > DeviceVersion   &&
                (InstallerVersion == null || Version.Parse(_availableUpdate.UpdateData.version) > InstallerVersion));
            if (CanDownload)
            {
                // When no download is offered, DownloadVersion keeps its previous value.
                DownloadVersion = Version.Parse(_availableUpdate.UpdateData.version);
                this.NotifyPropertyChanged(() => DownloadText);
            }
            this.NotifyPropertyChanged(() => DownloadVersion);


            // IsInitialized becomes true only after a full check has run.
            IsInitialized = true;
            this.NotifyPropertyChanged(() => UpgradeFile);
            this.NotifyPropertyChanged(() => InstallerVersion);
            this.NotifyPropertyChanged(() => UpgradeText);
            UpdateVersionText();
        }

        /// <summary>
        /// Builds DetailsText from the state that CheckVersions sets. Example: with no package, a
        /// device at 2.2 and an offer at 2.2 show the no-firmware text plus the up-to-date note. A
        /// package at 2.1 on a device at 2.0 clears the text, and a package at 2.0 on a device at
        /// 2.0 shows up-to-date unless a download is offered.
        /// </summary>
        void UpdateVersionText()
        {
            // new Version() is 0.0, which is treated the same as having no package.
            if (InstallerVersion == null || InstallerVersion == new Version())
            {
                this.DetailsText = Properties.Resources.Error_NoFirmwareAvailable;
                // am I out of date?
                try
                {
                    // DownloadVersion is overwritten from the offer here even when CanDownload is
                    // false; parse errors are swallowed so the no-firmware text still shows.
                    if (DeviceVersion != null && _availableUpdate != null)
                    {
                        DownloadVersion = Version.Parse(_availableUpdate.UpdateData.version);
                        if (DownloadVersion != null && DeviceVersion >= DownloadVersion)
                        {
                            this.DetailsText += " " + Properties.Resources.Error_FirmwareUpToDate;
                        }

                    }
                    if (_failedToGetAvailableUpdate)
                    {
                        this.DetailsText += Environment.NewLine + Properties.Resources.Error_NoInternet;
                    }
                }
                catch
                {

                }
                

            }
            else
            {
                // A newer package needs no note, so the text is cleared and the no-internet note
                // is skipped.
                if (InstallerVersion > DeviceVersion)
                {
                    this.DetailsText = "";
                    return;
                }
                this.DetailsText = Properties.Resources.Error_FirmwareUpToDate;
                // An offered download replaces the up-to-date note with an empty text.
                if (CanDownload)
                {
                    this.DetailsText = "";
                }
                

                if (_failedToGetAvailableUpdate)
                {
                    this.DetailsText += Environment.NewLine + Properties.Resources.Error_NoInternet;
                }
            }
        }


        /// <summary>
        /// Opens the image window modally; only a true dialog result triggers a new version check,
        /// and any exception is logged.
        /// </summary>
        private void DoDownload()
        {
            try
            {
                SimPadMissingImageWindow s = new SimPadMissingImageWindow(System.Windows.Application.Current.MainWindow,false, this.SimPadDevice.IsPlusPlatform, _lleapEventHubHandlerService, this.SimPadDevice.Platform);
                if (s.ShowDialog() == true)
                {
                    this.CheckVersions();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
        }

        private void DoUSB()
        {
            try
            {
                // Same window as DoDownload, but with the second constructor argument set to true.
                SimPadMissingImageWindow s = new SimPadMissingImageWindow(System.Windows.Application.Current.MainWindow, true, this.SimPadDevice.IsPlusPlatform, _lleapEventHubHandlerService, this.SimPadDevice.Platform);
                if (s.ShowDialog() == true)
                {
                    // A file forced from the window is used like a custom selection, with
                    // CanUpgrade forced true; otherwise the versions are checked again.
                    if (!String.IsNullOrEmpty(s.ForcedUpgradeFile))
                    {
                        this.UpgradeFile = s.ForcedUpgradeFile;
                        this.InstallerVersion = SpuFileHelper.ExtractSPUVersion(this.UpgradeFile);
                        this.CanUpgrade = true;
                        this.NotifyPropertyChanged(() => InstallerVersion);
                        this.NotifyPropertyChanged(() => UpgradeText);
                        this.NotifyPropertyChanged(() => UpgradeFile);
                        this.UpdateVersionText();
                    }
                    else
                    {
                        this.CheckVersions();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
        }
    }
}
