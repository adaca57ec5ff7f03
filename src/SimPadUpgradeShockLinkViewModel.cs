/*
 * Runs the wizard step that upgrades the ShockLink module through a ShockLinkUpgrader passed in by
 * the caller. Start shows a 0% message, subscribes to progress and starts the upgrade. Each
 * progress callback then rewrites the message, and the step becomes ready for the next one only
 * when progress reaches 100.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ObbeNor.SimPad.Download;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;





using MessageBox = System.Windows.MessageBox;
using Localization = ObbeNor.Localization;
namespace ObbeNor
{
    class SimPadUpgradeShockLinkViewModel : WizardStepWithMessage
    {
        readonly string title;
        ShockLinkUpgrader _upgrader = null;
        SimPadDevice _device;
        public override string Title { get { return title; } }

        internal SimPadUpgradeShockLinkViewModel(SimPadDevice device,ShockLinkUpgrader upgrader)
            : base()
        {
            this._device = device;
            this._upgrader = upgrader;
            title = string.Format(ObbeNor.Properties.Resources.UpdatingShockLinkTitleFormat, _device.Name);

            // Back stays disabled for the whole upgrade, since nothing in this class enables it
            // again.
            this.CanGoBack = false;
        }

        public override void Start(CancellationToken token)
        {
            SetMessage(MessageEnum.Message, string.Format(ObbeNor.Properties.Resources.UpdatingShockLinkMessageFormat, _device.Type.GetDescription(), _device.Name, 0));
            _upgrader.SubscribeProgressChanged(UpdateProgressChanged);
            _upgrader.StartUpgrade();
        }

        public override void Stop(StopMethod method)
        {
            base.Stop(method);
        }
        /// <summary>
        /// A value of 100 or more finishes the step and 1 to 99 updates the percentage, while 0 or
        /// a negative value leaves the message unchanged. Example: 45 shows 45 and 100 shows the
        /// done text.
        /// </summary>
        public void UpdateProgressChanged(int percent)
        {
            if (percent >= 100)
            {
                IsReadyForNext = true;
                SetMessage(MessageEnum.Message, string.Format(ObbeNor.Properties.Resources.UpdatingShockLinkDoneFormat, _device.Type.GetDescription(), _device.Name));
            }
            else if(percent > 0)
            {
                SetMessage(MessageEnum.Message, string.Format(ObbeNor.Properties.Resources.UpdatingShockLinkMessageFormat, _device.Type.GetDescription(), _device.Name, percent));
            }
        }
    }
}
