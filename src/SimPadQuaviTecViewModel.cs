/*
 * Sends the serial number held in the bound SerialNumber property to a SimPad. SetSerialNumber
 * opens a SimPadUploader with a ten-second timeout against the device address, checks ServerStatus
 * after the call and reports the result as a message.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Runtime.CompilerServices;
using ObbeNor.Properties;

namespace ObbeNor
{
    /// <summary>
    /// Wizard step that writes a Zalrevel serial number to the SimPad. Start does nothing. The work
    /// runs only when SetSerialNumberCommand is invoked.
    /// </summary>
    class SimPadQuaviTecViewModel : WizardStepWithMessage
    {
        private readonly string title;
        private readonly string deviceTypeName;
        private SimPadDevice device;
        private string serialNumber;

        #region Public Methods
        public SimPadQuaviTecViewModel(SimPadDevice _device)
        {
            device = _device;
            deviceTypeName = Tools.GetDescription(_device.Type);
            title = Localization.Translate("Set serial Zalrevel serial number for {0}", device.Name);
        }


        public override string Title => title;

        public override void Start(CancellationToken cancellationToken)
        {
        }

        #endregion

        #region <Public properties>
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                // An unchanged value skips the notification.
                if (serialNumber == value) return;
                serialNumber = value;
                NotifyPropertyChanged(() => SerialNumber);
            }
        }

        #endregion

        #region Commands

        private void SetSerialNumber()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(10);
                string host = device.DeviceAddress.ToString();

                SimPadUploader uploader = new SimPadUploader(device.Platform, host, timeout);

                SetMessage(MessageEnum.Message, Localization.Translate("Setting serial number on {0}. Please wait...", deviceTypeName));
                // Passes the field as bound, which is null if nothing has been entered.
                uploader.QuaviTec(device.Platform, serialNumber);
                if (uploader.ServerStatus == SimPadServerStatus.Error)
                {
                    // A server error is reported as a message; no exception is thrown.
                    SetMessage(MessageEnum.Message, Localization.Translate("Setting serial number on {0} has failed. See the log for more information.", deviceTypeName));
                }
                else
                {
                    SetMessage(MessageEnum.Message, Localization.Translate("Setting serial number on {0} has succeeded.", deviceTypeName));
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while setting serial number");
                SetMessage(MessageEnum.Message, Localization.Translate("An exception occurred trying to set serial number. See 'Details' or program log file for more info."));

            }
            // Ready is set after success, server error or exception alike, so the wizard can move
            // on in every case.
            IsReadyForNext = true;
        }

        public ICommand SetSerialNumberCommand
        {
            get
            {
                // A new command is built on every read, and no CanExecute guard is passed.
                return new DelegateCommand(
                    o => SetSerialNumber());

            }
        }
        #endregion
    }
}
