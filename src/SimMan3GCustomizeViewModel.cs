/*
 * Drives a wizard step that renames a networked simulator and changes its patient age group and
 * gender. The constructor takes the chosen ManikinInfo, and Start opens a SimMan connection to the
 * IP address in its source, reads the current settings and records them as the originals. Bound
 * setters then update the working values, revalidate the name and refresh CanApplyChanges.
 * ApplyChanges asks for confirmation, writes age and gender first and the name last, because a
 * successful rename commits, restarts the device and ends this process. Start must run before
 * RetryCommand or ApplyChangesCommand, since simcom is assigned only there.
 */
using System;
using System.Net;
using System.Linq;
using System.Windows;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using MDNSServices;
using Zalrevel.Events.Models;

namespace ObbeNor
{
    class SimMan3GCustomizeViewModel : WizardStepWithMessage
    {
        /// <summary>
        /// Keys of the settings dictionary read by PollSettings and written by
        /// ModifySimulatorAgeAndGender.
        /// </summary>
        private const string IS_MALE_KEY = "isMale";
        private const string AGE_KEY = "age";
        /// <summary>
        /// These bounds are inserted as the repetition quantifier of the name regex; the maximum is
        /// also exposed to the view through MaxSimulatorNameLength.
        /// </summary>
        private const int MIN_SIMULATOR_NAME_LENGTH = 1;
        private const int MAX_SIMULATOR_NAME_LENGTH = 32;


        #region Fields

        /// <summary>
        /// Set only by the constructor that takes a ManikinInfo.
        /// </summary>
        private readonly string title;

        private string newSimulatorName;
        private string newSimulatorNameError;
        private bool contacting;
        private bool comError;
        private ManikinInfo simulatorInfo;

        /// <summary>
        /// Null until Start creates it.
        /// </summary>
        private SimMan simcom;

        private int patientAge = 0;
        private int patientAgeUnitIndex = 0;

        /// <summary>
        /// The original indices hold the values read in Start or last written to the device;
        /// CanApplyChanges compares the working indices against them.
        /// </summary>
        private int originalPatientGenderIndex;
        private int patientGenderIndex;

        #endregion

        #region Properties
        public override string Title
        {
            get { return this.title; }
        }

        /// <summary>
        /// Both group indices stay -1 until Start records the polled values.
        /// </summary>
        private int ageGroupIndex = -1;
        private int originalAgeGroupIndex = -1;

        #endregion

        public SimMan3GCustomizeViewModel() : base() { }

        /// <summary>
        /// The name fields start equal to the manikin's name with an empty error, so neither a name
        /// change nor an error is reported until the user edits the name.
        /// </summary>
        public SimMan3GCustomizeViewModel(ManikinInfo manikinInfo) : base()
        {
            this.simulatorInfo = manikinInfo;
            this.title = String.Format(Properties.Resources.CustomizeDeviceFormat, manikinInfo.Name);
            this.newSimulatorName = manikinInfo.Name;
            this.CurrentSimulatorName = manikinInfo.Name;
            this.newSimulatorNameError = string.Empty;

            this.contacting = false;
            this.comError = false;
        }

        public bool Contacting
        {
            get { return contacting; }
            set { contacting = value; NotifyPropertyChanged(() => this.Contacting); }
        }

        public bool ComError
        {
            get { return comError; }
            set { comError = value; NotifyPropertyChanged(() => this.ComError); }
        }

        /// <summary>
        /// Validation runs before the value is stored, so NewSimulatorNameError is current when
        /// CanApplyChanges is re-read; the name and the error both feed that property.
        /// </summary>
        public string NewSimulatorName
        {
            get
            {
                return newSimulatorName;
            }
            set
            {
                this.SimulatorNameValidation(value);
                newSimulatorName = value;
                NotifyPropertyChanged(() => this.CanApplyChanges);
                NotifyPropertyChanged(() => this.NewSimulatorName);
            }
        }

        public string NewSimulatorNameError
        {
            get { return this.newSimulatorNameError; }
            set { this.newSimulatorNameError = value; NotifyPropertyChanged(() => this.NewSimulatorNameError); }
        }

        public ICommand RetryCommand
        {
            get
            {
                // Each read builds a new command whose canExecute always returns true; executing
                // it polls the device again.
                return new DelegateCommand(async o =>
                {
                    await PollSettings();
                }, o => true);
            }
        }

        public bool AgeGenderSupported
        {
            get
            {
                // Only entries found through mDNS carry this tuple. Start casts Source to the same
                // type; for any other source the cast yields null, the Item1 access throws, and
                // the catch logs it.
                return (this.simulatorInfo.Source is Tuple<IPAddress, MDNSServiceItem>);
            }
        }

        public bool AgeGenderChangeable
        {
            get
            {
                return (AgeGenderSupported);
            }
        }

        public bool CanApplyChanges
        {
            get
            {
                // For example, a valid name with the age group changed from 0 to 1 gives true,
                // while any pending name error gives false whatever else changed.
                return (
                    !IsErrorPresent
                    && (
                        (ageGroupIndex != originalAgeGroupIndex)
                        || (patientGenderIndex != originalPatientGenderIndex)
                        || IsSimulatorNameChanged
                    )
                );
            }
        }
        public string CurrentSimulatorName { get; set; }

        public int MaxSimulatorNameLength => MAX_SIMULATOR_NAME_LENGTH;
        private bool IsAgeOrGenderChanged => (this.originalAgeGroupIndex != ageGroupIndex || this.originalPatientGenderIndex != this.patientGenderIndex);
        /// <summary>
        /// Compares with the name passed to the constructor, case-sensitively, so changing only the
        /// letter case also counts as a change.
        /// </summary>
        private bool IsSimulatorNameChanged => (this.simulatorInfo.Name != this.NewSimulatorName);
        private bool IsErrorPresent => this.newSimulatorNameError != string.Empty;

        /// <summary>
        /// A null result from GetSimulatorCustomSettings is taken as a communication failure and
        /// sets ComError; Contacting brackets the request for the view.
        /// </summary>
        private async Task PollSettings()
        {
            this.Contacting = true;
            this.ComError = false;

            Dictionary<string, string> settings = await simcom.GetSimulatorCustomSettings();


            if (settings != null)
            {
                if (settings.ContainsKey(IS_MALE_KEY))
                {
                    // ModifySimulatorAgeAndGender writes "1" for gender index 0 and "2" for index
                    // 1, so "2" maps back to 1 and "1" or "0" to 0; non-numeric text makes
                    // Int16.Parse throw.
                    this.PatientGenderIndex = (Int16.Parse(settings[IS_MALE_KEY]) > 1) ? 1 : 0;
                }

                if (settings.ContainsKey(AGE_KEY))
                {
                    // Any age above 70 maps to group 1; ModifySimulatorAgeAndGender writes 80 for
                    // group 1 and 32766, which is no age, for group 0.
                    Int16 age = Int16.Parse(settings[AGE_KEY]);
                    // For example, 80 gives group 1, while 45 and 32766 give group 0.
                    this.AgeGroupIndex = (age > 70 && age != 32766) ? 1 : 0;
                }
            }
            else
            {
                this.ComError = true;
            }

            this.Contacting = false;
        }

        #region Commands
        /// <summary>
        /// The checks short-circuit: if the name change is declined, the age and gender dialog is
        /// never shown. In both declined cases nothing is sent, and only the declined part is
        /// reset.
        /// </summary>
        private async Task ApplyChanges()
        {
            if (!ShowNameChangedNotificationIfChanged() || !ShowAgeOrGenderChangedNotificationIfChanged())
            {
                return;
            }

            // The wait cursor is restored after the try/catch, so it also returns after a failure;
            // after a successful rename the process has already exited.
            Application.Current.MainWindow.Cursor = Cursors.Wait;

            try
            {
                // Age and gender go first because ModifySimulatorName ends the process on success,
                // which would skip any step after it.
                if (this.IsAgeOrGenderChanged)
                {
                    await ModifySimulatorAgeAndGender();
                    MessageBox.Show(Properties.Resources.SimulatorPropertiesChangedText, Properties.Resources.Information_Title, MessageBoxButton.OK);
                }

                if (this.IsSimulatorNameChanged)
                {
                    await ModifySimulatorName();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error applying changes for custom 3g settings");
                MessageBox.Show(Properties.Resources.Error_FailedApplyCustomSettingsText, Properties.Resources.Error_FailedApplyCustomSettingsTitle, MessageBoxButton.OK);
            }

            Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }

        public ICommand ApplyChangesCommand
        {
            // The returned task is not awaited, so the command returns at the first await;
            // failures inside the try are caught and shown by ApplyChanges itself.
            get { return new DelegateCommand(o => { this.ApplyChanges(); }, null); }
        }
        #endregion commands

        /// <summary>
        /// The equality guard avoids redundant notifications when polling or reverting sets the
        /// same value again.
        /// </summary>
        public int AgeGroupIndex
        {
            get { return this.ageGroupIndex; }
            set
            {
                if (value == this.ageGroupIndex)
                {
                    return;
                }
                this.ageGroupIndex = value;
                NotifyPropertyChanged(() => this.AgeGroupIndex);
                NotifyPropertyChanged(() => this.CanApplyChanges);
            }
        }

        public string PatientAge
        {
            get
            {
                return patientAge.ToString();
            }
            // Text that is not an integer leaves the stored age unchanged but still raises the
            // notification, so the view re-reads it; typing "abc" makes the field show the last
            // valid number again.
            set
            {
                int newAgeValue;

                if (Int32.TryParse(value, out newAgeValue))
                {
                    if (patientAge == newAgeValue)
                    {
                        return;
                    }
                    this.patientAge = newAgeValue;
                    NotifyPropertyChanged(() => this.PatientAge);
                }
                else
                {
                    NotifyPropertyChanged(() => this.PatientAge);
                }
            }
        }

        public int PatientAgeUnitIndex
        {
            get
            {
                return this.patientAgeUnitIndex;
            }
            set
            {
                if (this.patientAgeUnitIndex == value)
                {
                    return;
                }

                this.patientAgeUnitIndex = value;
                NotifyPropertyChanged(() => this.PatientAgeUnitIndex);
            }
        }

        public int PatientGenderIndex
        {
            get { return this.patientGenderIndex; }
            // Same guard and notifications as AgeGroupIndex, because gender also feeds
            // CanApplyChanges.
            set
            {
                if (this.patientGenderIndex == value)
                {
                    return;
                }
                this.patientGenderIndex = value;
                NotifyPropertyChanged(() => this.PatientGenderIndex);
                NotifyPropertyChanged(() => this.CanApplyChanges);
            }
        }

        /// <summary>
        /// The navigation flags are set first, so they hold even if connecting fails. Wait blocks
        /// until the poll finishes and wraps any failure in an AggregateException, which the catch
        /// logs. The originals are copied afterwards, so the polled state counts as unchanged.
        /// </summary>
        public override void Start(CancellationToken token)
        {
            try
            {
                this.CanGoBack = true;
                this.IsReadyForNext = true;

                Tuple<IPAddress, MDNSServiceItem> source = this.simulatorInfo.Source as Tuple<IPAddress, MDNSServiceItem>;
                simcom = new SimMan(source.Item1, this.simulatorInfo.Name);
                this.PollSettings().Wait();
                this.originalAgeGroupIndex = this.ageGroupIndex;
                this.originalPatientGenderIndex = this.patientGenderIndex;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error starting custom 3g ViewModel");
            }
        }

        public override void Stop(StopMethod stopMethod)
        {
            base.Stop(stopMethod);
        }

        /// <summary>
        /// Returns true when there is nothing to confirm. On decline, the name is reset through the
        /// setter, which reruns validation and notifications.
        /// </summary>
        private bool ShowNameChangedNotificationIfChanged()
        {
            if (!this.IsSimulatorNameChanged)
            {
                return true;
            }

            StringBuilder notification = new StringBuilder(Properties.Resources.SimulatorNameChangeNotification1Text);
            notification.Append('\n').Append(Properties.Resources.SimulatorNameChangeNotification2Text);
            notification.Append('\n').Append(Properties.Resources.SimulatorNameChangeNotification3Text);

            if (!ShowConfirmationModal(notification.ToString()))
            {
                NewSimulatorName = this.CurrentSimulatorName;
                return false;
            }

            return true;
        }

        /// <summary>
        /// On decline, both indices are restored through their setters so CanApplyChanges is
        /// refreshed.
        /// </summary>
        private bool ShowAgeOrGenderChangedNotificationIfChanged()
        {
            if (this.IsAgeOrGenderChanged && !ShowConfirmationModal(Properties.Resources.AgeOrGenderChangeNotificationText))
            {
                AgeGroupIndex = this.originalAgeGroupIndex;
                PatientGenderIndex = this.originalPatientGenderIndex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only Yes or OK count as consent; every other result, including closing the dialog,
        /// counts as refusal.
        /// </summary>
        private bool ShowConfirmationModal(string msg)
        {
            MessageBoxResult dialogResult = MessageBox.Show(msg, Properties.Resources.Warning_Title, MessageBoxButton.YesNo);

            switch (dialogResult)
            {
                case MessageBoxResult.None:
                case MessageBoxResult.Cancel:
                case MessageBoxResult.No:
                    return false;
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                default:
                    return false;
            }
        }

        private async Task ModifySimulatorAgeAndGender()
        {
            // Group 1 is written as 80 and group 0 as 32766; gender index 0 is written as "1" and
            // index 1 as "2", the inverse of what PollSettings reads.
            Dictionary<string, string> dictionary = new Dictionary<string, string>() { { AGE_KEY, (this.ageGroupIndex == 1) ? "80" : "32766" }, { IS_MALE_KEY, (this.patientGenderIndex == 0) ? "1" : "2" } };
            await this.simcom.SetSimulatorCustomSettings(dictionary);
            // Polling again loads what the device now reports before those values become the new
            // originals, which makes CanApplyChanges false for age and gender.
            await this.PollSettings();

            this.originalAgeGroupIndex = this.ageGroupIndex;
            this.originalPatientGenderIndex = this.patientGenderIndex;

            NotifyPropertyChanged(() => this.CanApplyChanges);
            NotifyPropertyChanged(() => this.AgeGroupIndex);
            NotifyPropertyChanged(() => this.PatientGenderIndex);

        }

        private async Task ModifySimulatorName()
        {
            // A false result throws, and ApplyChanges catches it and shows the failure dialog. On
            // success, Environment.Exit ends the application after the device commits and
            // restarts, so nothing after this call runs.
            if (await simcom.SetManikinName(this.NewSimulatorName))
            {
                StringBuilder nameChangedText = new StringBuilder(Properties.Resources.SimulatorNameChanged1Text);
                nameChangedText.Append('\n').Append(Properties.Resources.SimulatorNameChanged2Text);

                MessageBox.Show(nameChangedText.ToString(), Properties.Resources.Information_Title, MessageBoxButton.OK);

                await simcom.CommitAndRestart();
                Environment.Exit(0);
            }
            else
            {
                throw new Exception("Error occurred during the update of the simulator's name");
            }
        }

        /// <summary>
        /// Checks wherether the new simulator name complies with the required name format.
        /// </summary>
        /// <param name="nameCandidate">Manikin new name</param>
        private void SimulatorNameValidation(string nameCandidate)
        {
            // {0} becomes "{1,32}", giving "^([a-zA-Z0-9](-+[a-zA-Z0-9])*){1,32}$". Hyphens may
            // only stand between letters or digits: "Sim-3G" and "a--b" match, while "-sim",
            // "sim-" and "a_b" do not. A null candidate makes IsMatch throw, and a match running
            // over 100 ms throws RegexMatchTimeoutException.
            var regex = new Regex(
                string.Format(
                    "^([a-zA-Z0-9](-+[a-zA-Z0-9])*){0}$",
                    "{" + MIN_SIMULATOR_NAME_LENGTH + "," + MAX_SIMULATOR_NAME_LENGTH + "}"
                ),
                RegexOptions.IgnoreCase,
                TimeSpan.FromMilliseconds(100.0)
            );

            // Clearing first removes an earlier message once the name becomes valid.
            this.NewSimulatorNameError = string.Empty;

            if (!regex.IsMatch(nameCandidate))
            {
                this.NewSimulatorNameError = Properties.Resources.SimulatorNameFormatErrorMessage;
            }

            NotifyPropertyChanged(() => this.IsErrorPresent);
        }
    }
}
