/*
 * Wizard step that offers one button, which calls Next to move on to scanning for simulators.
 * Start only marks the step as not ready for Next, and Stop defers to the base class.
 */
using Lleap.Common.Configs;
using Lleap.EventHub.Handler;
using Lleap.EventHub.Handler.Events;
using System.Collections.Generic;
using static Lleap.Common.Logger.Log;

namespace ObbeNor
{
    class HelpFindLinkboxViewModel : WizardStepWithMessage
    {
        /// <summary>
        /// Filled once in the constructor; as a List rather than an observable collection, it
        /// raises no change notifications.
        /// </summary>
        public List<ButtonItemInfo> ButtonItems { get; set; }

        public HelpFindLinkboxViewModel()
        {
            ButtonItems = new List<ButtonItemInfo>();
            ButtonItems.Add(
                new ButtonItemInfo(
                    Properties.Resources.Button_ScanForSimulators,
                    null,
                    new DelegateCommand((o) =>
                    {
                        Next();
                    },
                    null)));
        }

        public override string Title
        {
            get { return Properties.Resources.AppTitle; }
        }

        public override void Start(System.Threading.CancellationToken cancellationToken)
        {
            IsReadyForNext = false;
        }

        public override void Stop(StopMethod method)
        {
            base.Stop(method);
        }

    }
}
