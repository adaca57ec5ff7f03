/*
 * Hosts the wizard UI; on closing, it asks the MainViewModel in its DataContext to stop the
 * current step and background work, and cancels the close if that returns false.
 */
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using System.Windows;

namespace ObbeNor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : LleapBaseWindow
	{
		public MainWindow(LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
		{
			InitializeComponent();
		}

		//-------------------------------------------------------------

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var model = this.DataContext as MainViewModel;
			e.Cancel = !model.Closing();
		}
	}
}
