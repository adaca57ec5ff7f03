// Replacement for the shared WPF base library (Lleap.Ui.Base): the brushes, fonts and styles that the
// program's XAML looks up by key, in plain form. The base window and user control carry them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lleap.Ui.Base.Bases
{
	public static class BaseResources
	{
		public static ResourceDictionary Create()
		{
			var resources = new ResourceDictionary();
			resources["LbmsError"] = Brushes.Firebrick;
			resources["DefaultTextFontFamily"] = new FontFamily("Segoe UI");
			resources["SubheadingFontSize"] = 16.0;

			var body = new Style(typeof(Control));
			body.Setters.Add(new Setter(Control.FontSizeProperty, 14.0));
			resources["LmsBody2Text"] = body;

			var secondary = new Style(typeof(Button));
			secondary.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(12, 4, 12, 4)));
			secondary.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 80.0));
			resources["LbmsSecondaryButton"] = secondary;

			var primary = new Style(typeof(Button), secondary);
			primary.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
			resources["LbmsPrimaryButton"] = primary;
			return resources;
		}
	}
}
