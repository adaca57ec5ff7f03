using Lleap.Ui.Base.Bases.Windows;

namespace ObbeNor
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : LleapBaseWindow
	{
		public AboutView()
		{
			InitializeComponent();
		}
	}
}
