/*
 * Dialog shell that builds the view model with CloseWithAnswer as its close callback and binds it
 * as DataContext. Whenever the window closes, it stops downloads and the drive-scan timer.
 * ForcedUpgradeFile passes the chosen USB image path through to the code that opened the dialog.
 */
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObbeNor.SimPad.Download
{
    /// <summary>
    /// Interaction logic for SimPadMissingImageWindow.xaml
    /// </summary>
    public partial class SimPadMissingImageWindow : LleapBaseWindow
    {
        public string ForcedUpgradeFile { get { return viewModel.ForcedUpgradeFile; } }
        private SimPadMissingImageViewmodel viewModel;
        private bool yesClicked = false;

        public SimPadMissingImageWindow(Window owner, bool usbCheckOnly, bool isPlusDevice, LleapEventHubHandlerService eventHubHandler, SimPadPlatformType platform) : base(eventHubHandler)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.viewModel = new SimPadMissingImageViewmodel(CloseWithAnswer, usbCheckOnly, isPlusDevice, platform);
            this.DataContext = viewModel;
        }

        /// <summary>
        /// The view model calls this from thread-pool and timer threads, so DialogResult and Close
        /// are marshalled onto the window's own dispatcher.
        /// </summary>
        private void CloseWithAnswer(bool answerYes) {
            yesClicked = answerYes;
            this.Dispatcher.Invoke(() => {
                this.DialogResult = answerYes;
                this.Close();
            });
        }

        /// <summary>
        /// Runs on every close, including closes from CloseWithAnswer, so downloads and the timer
        /// stop however the dialog ends.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            viewModel.StopDownload();
            viewModel.StopTicker();
        }
    }
}
