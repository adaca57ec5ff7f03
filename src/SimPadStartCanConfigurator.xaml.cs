/*
 * Runs a wizard step that asks a device to start its CAN configurator and shows the outcome as a
 * step message. The user control only loads its XAML, and the view model does the work. On Start,
 * the view model builds a SimPadUploader from the device's platform and address and sends the
 * start request synchronously. It then marks the step ready whatever happened, so a failure only
 * changes the text shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using System.Threading;





namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadStartCanConfigurator.xaml
    /// </summary>
    public partial class SimPadStartCanConfigurator : LleapBaseSpecialIotUserControl
    {
        public SimPadStartCanConfigurator()
        {
            InitializeComponent();

        }
    }
    class SimPadStartCanConfiguratorViewModel : WizardStepWithMessage
    {
        readonly string title;
        readonly string deviceTypeName;
        private SimPadDevice device;
        public override string Title { get { return title; } }

        public SimPadStartCanConfiguratorViewModel(SimPadDevice _device)
        {
            this.device = _device;
            // The type description is read once here and reused in the waiting message.
            deviceTypeName = _device.Type.GetDescription();
            this.title = Localization.Translate("Start CAN configurator for {0}", device.Name);
        }

        public override void Start(CancellationToken cancellationToken)
        {
            StartConfigurator();
            // Set after StartConfigurator returns, including after an error status or a caught
            // exception, so the user can always move on.
            IsReadyForNext = true;
        }

        private void StartConfigurator()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(10.0);

                string addr = device.DeviceAddress.ToString();
                SimPadUploader su = new SimPadUploader(device.Platform, addr, timeout);

                this.SetMessage(MessageEnum.Message, Localization.Translate("Starting CAN config on {0}. Please wait...", deviceTypeName));
                su.StartCanConfigurator(device.Platform);
                // Only the Error status is checked, so any other status leaves the 'please wait'
                // message as the final text.
                if (su.ServerStatus == SimPadServerStatus.Error)
                    this.SetMessage(MessageEnum.Error, "Can configurator launch failed");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception while trying to start CAN configurator");
                // The exception is logged in full, but the user sees it at Message level rather
                // than Error, with a pointer to the details or log.
                SetMessage(MessageEnum.Message, Localization.Translate("An exception occurred trying to start can configurator. See 'Details' or program log file for more info."));
            }
        }
    }

}
