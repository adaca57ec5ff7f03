// Replacement for the shared WPF base library (Lleap.Ui.Base): the base of the program's views, which
// reports each click that the view's XAML routes to LocalClickEventHandler to the telemetry hub.
using System.Windows;
using System.Windows.Controls;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.Ui.Base.Bases.UserControls
{
	public class LleapBaseSpecialIotUserControl : UserControl
	{
		public LleapBaseSpecialIotUserControl()
		{
			Resources.MergedDictionaries.Add(BaseResources.Create());
		}

		public async void LocalClickEventHandler(object sender, RoutedEventArgs e)
		{
			await LleapEventHubHandlerService.Instance().SendClickUserInteractionEventAsync(sender as FrameworkElement, GetType());
		}
	}
}
