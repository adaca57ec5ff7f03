/*
 * Lets the user force a firmware reflash of a simulator attached to a SimPad and follows the run
 * through parameters on the vscom ParameterManager. The constructor and ParameterChanged read
 * those parameters and parse the reported manikin type and the available firmware into bindable
 * properties. Start recomputes which firmware choices the view offers from the current type.
 * SelectSimulator sets selectedType, which gates StartForceUpgradeSimulatorCommand, and
 * StartForceUpdate sends a FORCE update request to the server. Progress then arrives as events
 * until it reaches 100, when ProgrammingProgressFinished reports the outcome, disconnects and lets
 * the wizard move on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows;
using ObbeNor.Properties;

namespace ObbeNor
{
    class SimPadForceUpgradeSimViewModel : WizardStepWithMessage
    {
        /// <summary>
        /// Built once in the constructor from the device name and returned unchanged by Title.
        /// </summary>
        private readonly string title;
        private readonly SimPadDevice device;
        /// <summary>
        /// Numeric manikin type, overwritten by ParseUpdateInfo, by the CurrentManikinType event
        /// and by DecideAvailableFirmwareSelections.
        /// </summary>
        private int currentManikinType = 0;
        /// <summary>
        /// Only stored and logged; no decision in this class reads it.
        /// </summary>
        private int manikinState = 0;
        private int manikinUpdateProgress = 0;
        /// <summary>
        /// Progress value held just before the latest update. When progress hits 100 it tells
        /// ProgrammingProgressFinished whether the run went from 99, from 0 or from some other
        /// value.
        /// </summary>
        private int prevManikinUpdateProgress = 0;
        /// <summary>
        /// Firmware version text taken from the fourth field of the update info; a later info
        /// string with fewer fields leaves it as it was.
        /// </summary>
        private string currentManikinSW;
        /// <summary>
        /// Raw info string for the connected manikin, parsed by ParseUpdateInfo.
        /// </summary>
        private string manikinUpdateInfo;
        /// <summary>
        /// Raw semicolon-separated list of firmware per manikin type, parsed by ParseUpdateInfos.
        /// </summary>
        private string manikinUpdateInfos;
        private string currentManikinTypeString;
        /// <summary>
        /// Bound flags that decide which firmware choices the view offers. ParseUpdateInfos sets
        /// them, and DecideAvailableFirmwareSelections overwrites them.
        /// </summary>
        private bool containsSimJuniorUpdate;
        private bool containsSimNewBUpdate;
        private bool containsSimManALSUpdate;
        private bool containsSimMomUpdate;
        private bool showForceUpdateProgress;
        private bool programmingOngoing;
        private string statusMessage;
        /// <summary>
        /// Type picked by the user; while it is NOT_DEFINED, CanStartForceUpdate keeps the start
        /// command disabled.
        /// </summary>
        private SimPadManikinType selectedType = SimPadManikinType.NOT_DEFINED;
        /// <summary>
        /// Enum form of the connected type, used for the description in CurrentManikinTypeString.
        /// </summary>
        private SimPadManikinType currentType = SimPadManikinType.NOT_DEFINED;
        /// <summary>
        /// Maps a manikin type number to its firmware version string; each ParseUpdateInfos call
        /// rebuilds it from scratch.
        /// </summary>
        private Dictionary<int, string> manikinSwVersions = new Dictionary<int, string>();
        VSCom vscom;
        /// <summary>
        /// Shown while no update info string is available.
        /// </summary>
        private string defaultManikinTypeString = Localization.Translate("Unknown type. (Check if simulator is properly attached)");
        /// <summary>
        /// Created on the first read of StartForceUpgradeSimulatorCommand and reused, so
        /// SelectSimulator and the event handler reach the same instance.
        /// </summary>
        private DelegateCommand _startForceUpgradeSimulatorCommand;
        /// <summary>
        /// A default Version() is 0.0 until ParseUpdateInfos finds an entry for the matching type.
        /// </summary>
        private Version alsSimSwVersion = new Version();
        private Version simJuniorSwVersion = new Version();
        private Version simMomSwVersion = new Version();
        private Version simNewBSwVersion = new Version();
        private Version simManALSSwVersion = new Version();

        #region Public Methods
        /// <summary>
        /// Reads the current update parameters before subscribing to changes, so the view starts
        /// with the device's present state. Stop removes the subscription and Start renews it.
        /// </summary>
        public SimPadForceUpgradeSimViewModel(SimPadDevice device, VSCom vscom)
        {
            // vscom must be set before the parameter reads below, which all go through its
            // ParameterManager.
            this.vscom = vscom;
            title = Localization.Translate("Firmware repair of Simulator connected to {0}", device.Name);
            this.device = device;
            // Convert.ToInt32 turns the stored object into an int; a null value gives 0.
            manikinState = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.ManikinState]);
            manikinUpdateProgress = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.ManikinUpdateProgress]);
            // The as cast gives null when the value is not a string, and the parse methods treat
            // null as no information.
            manikinUpdateInfo = vscom.ParameterManager[VSParameterEnum.ManikinUpdateInfo] as string;
            manikinUpdateInfos = vscom.ParameterManager[VSParameterEnum.ManikinUpdateInfos] as string;
            vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;
            SetMessage(MessageEnum.Message, Localization.Translate("Please select type of Simulator connected and start repair"));
            // Default text, which ParseUpdateInfo below replaces when info is present.
            currentManikinTypeString = defaultManikinTypeString;

            // Fills the per-type firmware flags and versions, then the current type text. Start
            // later overwrites the flags through DecideAvailableFirmwareSelections.
            ParseUpdateInfos();
            ParseUpdateInfo();
        }


        public override string Title => title;

        /// <summary>
        /// This setter and the ones below skip notification when the value is unchanged, so bound
        /// views refresh only on real changes.
        /// </summary>
        public string CurrentManikinTypeString
        {
            get => currentManikinTypeString;
            set
            {
                if (currentManikinTypeString == value)
                    return;
                currentManikinTypeString = value;
                NotifyPropertyChanged(() => CurrentManikinTypeString);
            }
        }

        public bool ContainsSimJuniorUpdate
        {
            get => containsSimJuniorUpdate;
            set
            {
                if (containsSimJuniorUpdate == value)
                    return;
                containsSimJuniorUpdate = value;
                NotifyPropertyChanged(() => ContainsSimJuniorUpdate);
            }
        }

        public bool ContainsSimNewBUpdate
        {
            get => containsSimNewBUpdate;
            set
            {
                if (containsSimNewBUpdate == value)
                    return;
                containsSimNewBUpdate = value;
                NotifyPropertyChanged(() => ContainsSimNewBUpdate);
            }
        }

        public bool ContainsSimManALSUpdate
        {
            get => containsSimManALSUpdate;
            set
            {
                if (containsSimManALSUpdate == value)
                    return;
                containsSimManALSUpdate = value;
                NotifyPropertyChanged(() => ContainsSimManALSUpdate);
            }
        }

        public bool ContainsSimMomUpdate
        {
            get => containsSimMomUpdate;
            set
            {
                if (containsSimMomUpdate == value)
                    return;
                containsSimMomUpdate = value;
                NotifyPropertyChanged(() => ContainsSimMomUpdate);
            }
        }

        /// <summary>
        /// Version's == compares by value, so assigning an equal, newly parsed version raises no
        /// notification.
        /// </summary>
        public Version AlsSimSwVersion
        {
            get => alsSimSwVersion;
            set
            {
                if (alsSimSwVersion == value)
                    return;
                alsSimSwVersion = value;
                NotifyPropertyChanged(() => AlsSimSwVersion);
            }
        }

        public Version SimJuniorSwVersion
        {
            get => simJuniorSwVersion;
            set
            {
                if (simJuniorSwVersion == value)
                    return;
                simJuniorSwVersion = value;
                NotifyPropertyChanged(() => SimJuniorSwVersion);
            }
        }

        public Version SimMomSwVersion
        {
            get => simMomSwVersion;
            set
            {
                if (simMomSwVersion == value)
                    return;
                simMomSwVersion = value;
                NotifyPropertyChanged(() => SimMomSwVersion);
            }
        }

        public Version SimNewBSwVersion
        {
            get => simNewBSwVersion;
            set
            {
                if (simNewBSwVersion == value)
                    return;
                simNewBSwVersion = value;
                NotifyPropertyChanged(() => SimNewBSwVersion);
            }
        }

        public Version SimManALSSwVersion
        {
            get => simManALSSwVersion;
            set
            {
                if (simManALSSwVersion == value)
                    return;
                simManALSSwVersion = value;
                NotifyPropertyChanged(() => SimManALSSwVersion);
            }
        }

        public bool ShowForceUpdateProgress
        {
            get => showForceUpdateProgress;
            set
            {
                if (showForceUpdateProgress == value)
                    return;
                showForceUpdateProgress = value;
                NotifyPropertyChanged(() => ShowForceUpdateProgress);
            }
        }

        /// <summary>
        /// Read-only text of manikinUpdateProgress. Because there is no setter, the
        /// ParameterChanged handler raises its notification.
        /// </summary>
        public string UpdateProgress => manikinUpdateProgress.ToString();

        public bool ProgrammingOngoing
        {
            get => programmingOngoing;
            set
            {
                if (programmingOngoing == value)
                    return;
                programmingOngoing = value;
                NotifyPropertyChanged(() => ProgrammingOngoing);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies even when the text is the same.
        /// </summary>
        public string StatusMessage
        {
            get => statusMessage;
            set
            {
                statusMessage = value;
                NotifyPropertyChanged(() => StatusMessage);
            }
        }

        /// <summary>
        /// CanStartForceUpdate is the guard, so the command can run only once a simulator type has
        /// been selected.
        /// </summary>
        public ICommand StartForceUpgradeSimulatorCommand
        {
            get
            {
                return _startForceUpgradeSimulatorCommand ?? (_startForceUpgradeSimulatorCommand = new DelegateCommand(
                           o => StartForceUpdate(),
                           CanStartForceUpdate));
            }
        }

        /// <summary>
        /// A new command is built on every read; SelectSimulator matches its parameter as text.
        /// </summary>
        public ICommand SelectSimulatorCommand
        {
            get
            {
                return new DelegateCommand(
                    o => SelectSimulator(o)
                    );
            }
        }
        /// <summary>
        /// Removing before adding keeps a single subscription even though the constructor already
        /// subscribed; removing a handler that is not attached does nothing.
        /// </summary>
        public override void Start(CancellationToken cancellationToken)
        {
            CanGoBack = true;
            vscom.ParameterManager.ParameterChanged -= ParameterManager_ParameterChanged;
            vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;
            // Recomputes the offered firmware choices from the current type each time the step
            // starts.
            DecideAvailableFirmwareSelections();
        }

        /// <summary>
        /// Detaching first stops progress events from reaching this step. Only Close disconnects
        /// vscom; other stop methods keep the connection.
        /// </summary>
        public override void Stop(StopMethod method)
        {
            vscom.ParameterManager.ParameterChanged -= ParameterManager_ParameterChanged;
            if (method == StopMethod.Close)
            {
                if (vscom != null)
                    vscom.Disconnect();
            }
            base.Stop(method);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Dispatches on which parameter changed and reads the new value back from the
        /// ParameterManager rather than from parValue.
        /// </summary>
        private void ParameterManager_ParameterChanged(object sender, VSParameterEnum parEnum, object parValue)
        {
            if (parEnum == VSParameterEnum.ManikinUpdateProgress)
            {
                // Saving the old value first lets the finish logic tell how progress reached 100.
                // For example, 99 then 100 counts as success, 0 then 100 as failure and 42 then
                // 100 as abrupt.
                prevManikinUpdateProgress = manikinUpdateProgress;
                manikinUpdateProgress = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.ManikinUpdateProgress]);
                NotifyPropertyChanged(() => UpdateProgress);
                // Finishing runs on any change event that leaves progress at 100.
                if (manikinUpdateProgress == 100) //We are finished
                {
                    ProgrammingProgressFinished(prevManikinUpdateProgress);
                }
            }
            else if (parEnum == VSParameterEnum.ManikinState)
            {
                manikinState = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.ManikinState]);
                Log.Info("ManikinState={0}", manikinState);
            }
            else if (parEnum == VSParameterEnum.ManikinUpdateInfo)
            {
                manikinUpdateInfo = vscom.ParameterManager[VSParameterEnum.ManikinUpdateInfo].ToString();
                // Re-parsing refreshes the shown type and firmware text.
                ParseUpdateInfo();
            }
            else if (parEnum == VSParameterEnum.CurrentManikinType)
            {
                // A type change resets the offered choices and clears the user's selection, so a
                // pick made for the previous manikin can't be started.
                currentManikinType = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.CurrentManikinType]);
                DecideAvailableFirmwareSelections();
                selectedType = SimPadManikinType.NOT_DEFINED;
                // The CanExecute call is queued on the application dispatcher rather than made
                // directly inside the handler.
                Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                {
                    _startForceUpgradeSimulatorCommand.CanExecute(new object());
                }));
            }
        }

        /// <summary>
        /// Splitting on both '=' and ',' turns "A=5,B=2.1" into ["A","5","B","2.1"]: index 1 holds
        /// the type number and index 3 the firmware version. With fewer than two parts, currentType
        /// keeps its earlier value.
        /// </summary>
        private void ParseUpdateInfo()
        {
            if (manikinUpdateInfo != null)
            {
                string[] pairs = manikinUpdateInfo.Split('=', ',');
                if (pairs.Length >= 2)
                {
                    // Non-numeric text here makes Convert.ToInt32 throw FormatException, which
                    // this method does not catch.
                    currentManikinType = Convert.ToInt32(pairs[1]);
                    try
                    {
                        currentType = (SimPadManikinType)currentManikinType;
                    }
                    catch (Exception e)
                    {
                        Log.Info("Unknown manikin type. Exception=" + e.Message);
                        currentType = SimPadManikinType.NOT_DEFINED;
                    }
                    // This interim text is replaced at the end of the method.
                    CurrentManikinTypeString = Tools.GetDescription(currentType);
                    if (pairs.Length >= 4)
                    {
                        currentManikinSW = pairs[3];
                    }
                }
                // Field count chooses the suffix. Four or more parts append the translated version
                // label and currentManikinSW. Fewer parts append the no-firmware note for a known
                // type and nothing for NOT_DEFINED.
                CurrentManikinTypeString = Tools.GetDescription(currentType) + (pairs.Length >= 4 ? " ( " + Localization.Translate("firnware version:") + " " + currentManikinSW + ")" : currentType != SimPadManikinType.NOT_DEFINED ? " " + Localization.Translate("(has no firmware)") : "");
            }
            else
            {
                // With no info string, the default hint text is shown.
                CurrentManikinTypeString = defaultManikinTypeString;
            }
        }

        private void ParseUpdateInfos()
        {
            // Clearing the map and the flags first stops entries from an earlier list from
            // surviving.
            manikinSwVersions.Clear();
            ContainsSimJuniorUpdate = false;
            ContainsSimMomUpdate = false;
            ContainsSimNewBUpdate = false;
            ContainsSimManALSUpdate = false;

            if (manikinUpdateInfos != null)
            {
                // Example: "A=3,B=1.0;A=5,B=2.1" gives two entries, mapping 3 to "1.0" and 5 to
                // "2.1". Entries that don't split into exactly four parts are skipped, including
                // the empty one after a trailing ';'.
                string[] manikins = manikinUpdateInfos.Split(';');
                foreach (string manikin in manikins)
                {
                    string[] pairs = manikin.Split('=', ',');
                    if (pairs.Length == 4)
                    {
                        try
                        {
                            manikinSwVersions.Add(Convert.ToInt32(pairs[1]), pairs[3]);
                        }
                        catch (System.FormatException)
                        {
                            // A non-numeric type number ends the whole loop and keeps the entries
                            // already added. A type number seen twice makes Add throw
                            // ArgumentException, which this catch does not handle.
                            break;
                        }
                    }
                }
            }
            foreach (KeyValuePair<int, string> pair in manikinSwVersions)
            {
                // Types without a case here stay in the map but offer no choice.
                switch ((SimPadManikinType)pair.Key)
                {
                    case SimPadManikinType.SIM_JUNIOR:
                        ContainsSimJuniorUpdate = true;
                        // new Version throws for text that isn't a valid version, such as "1" or
                        // "abc".
                        SimJuniorSwVersion = new Version(pair.Value);
                        break;
                    case SimPadManikinType.SIM_MOM:
                        ContainsSimMomUpdate = true;
                        SimMomSwVersion = new Version(pair.Value);
                        break;
                    case SimPadManikinType.SIM_NEW_B_ADV:
                        ContainsSimNewBUpdate = true;
                        SimNewBSwVersion = new Version(pair.Value);
                        break;
                    case SimPadManikinType.SIMMAN_ALS:
                        ContainsSimManALSUpdate = true;
                        Version v4 = new Version(pair.Value);
                        // An ALS entry whose major version is 0, such as "0.9", is stored but not
                        // offered.
                        if (v4.Major == 0) { ContainsSimManALSUpdate = false; };
                        SimManALSSwVersion = v4;
                        break;
                }
            }
        }

        /// <summary>
        /// These flags are overwritten from the current type alone, replacing whatever
        /// ParseUpdateInfos set. NOT_DEFINED offers Junior, Mom and NewB. RA_SIM and ADV_SKILLTRAINER
        /// offer only Mom.
        /// </summary>
        private void DecideAvailableFirmwareSelections()
        {
            // Reads the type straight from the server, so the result doesn't depend on what
            // ParseUpdateInfo last parsed.
            currentManikinType = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.CurrentManikinType]);
            ContainsSimJuniorUpdate = false;
            ContainsSimMomUpdate = false;
            ContainsSimNewBUpdate = false;
            ContainsSimManALSUpdate = false;

            // Any type other than the ones tested here leaves all four flags false, so no choice
            // is offered.
            if (currentManikinType == (int)SimPadManikinType.NOT_DEFINED)
            {
                ContainsSimJuniorUpdate = true;
                ContainsSimMomUpdate = true;
                ContainsSimNewBUpdate = true;
                ContainsSimManALSUpdate = false;
            }
            else if (currentManikinType == (int)SimPadManikinType.ADV_SKILLTRAINER || currentManikinType == (int)SimPadManikinType.RA_SIM)
            {
                ContainsSimMomUpdate = true;
            }
        }

        private void StartForceUpdate()
        {
            ShowForceUpdateProgress = true;
            // For a type whose numeric value is 4, this sends "Manikin=4,UpdateType=FORCE".
            string updateStr = "Manikin=" + (int)selectedType + ",UpdateType=FORCE";
            vscom.ParameterManager.SetOnServer(VSParameterEnum.ManikinUpdate, updateStr);
            // Progress for this request comes back later through ParameterChanged.
            ProgrammingOngoing = true;
            StatusMessage = Localization.Translate("Programming simulator...");
            Log.Info("ForceProgramming started. ManikinType={0}", selectedType);
        }

        private bool CanStartForceUpdate(object o)
        {
            // The argument is ignored; only the stored selection matters.
            return selectedType != SimPadManikinType.NOT_DEFINED;
        }

        private void SelectSimulator(object o)
        {
            // The parameter text must match one of these names exactly. Anything else clears the
            // selection and disables starting.
            switch (o.ToString())
            {
                case "SimJunior":
                    selectedType = SimPadManikinType.SIM_JUNIOR;
                    break;
                case "SimNewB":
                    selectedType = SimPadManikinType.SIM_NEW_B_ADV;
                    break;
                case "SimMom":
                    selectedType = SimPadManikinType.SIM_MOM;
                    break;
                case "SimManALS":
                    selectedType = SimPadManikinType.SIMMAN_ALS;
                    break;
                default:
                    selectedType = SimPadManikinType.NOT_DEFINED;
                    break;
            }
            // Asks the start command for its state again now that the selection has changed.
            _startForceUpgradeSimulatorCommand.CanExecute(new object());
        }

        /// <summary>
        /// prevProgress is the value reported just before 100: 0 means no progress was seen, 99
        /// means a full run, and anything else means a jump.
        /// </summary>
        private void ProgrammingProgressFinished(int prevProgress)
        {
            // inform the user
            if (prevProgress == 0)
            {
                StatusMessage = Localization.Translate("Repair firmware seems to have failed. Please ensure the manikin is properly connected to the LinkBox and try again.");
            }
            else if (prevProgress == 99)
            {
                StatusMessage = Localization.Translate("Repair firmware finished.");
            }
            else
            {
                StatusMessage = Localization.Translate("Repair firmware finished abruptly. Please check if it was properly repaired. Otherwise check all connections and try to repair it again.");
            }

            // The session is disconnected whatever the outcome. ProgrammingOngoing and
            // IsReadyForNext then release the view and the wizard.
            if (vscom != null)
                vscom.Disconnect();
            ProgrammingOngoing = false;
            IsReadyForNext = true;
        }
        #endregion
    }
}
