// Replacement for the shared WPF base library (Lleap.Ui.Base): the base of the program's windows, which
// reports each click that the window's XAML routes to LocalClickEventHandler to the telemetry hub.
using System.Windows;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.Ui.Base.Bases.Windows
{
	public class LleapBaseWindow : Window
	{
		private readonly LleapEventHubHandlerService _eventHubHandler;

		/// <summary>
		/// XAML needs a parameterless constructor on a root element that has a name.
		/// </summary>
		public LleapBaseWindow() : this(LleapEventHubHandlerService.Instance())
		{
		}

		public LleapBaseWindow(LleapEventHubHandlerService eventHubHandler)
		{
			_eventHubHandler = eventHubHandler;
			Resources.MergedDictionaries.Add(BaseResources.Create());
		}

		public async void LocalClickEventHandler(object sender, RoutedEventArgs e)
		{
			await _eventHubHandler.SendClickUserInteractionEventAsync(sender as FrameworkElement, GetType());
		}
	}
}
