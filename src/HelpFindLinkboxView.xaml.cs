using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
	/// <summary>
	/// Interaction logic for HelpFindLinkboxView.xaml
	/// </summary>
	public partial class HelpFindLinkboxView : LleapBaseSpecialIotUserControl
	{
		public HelpFindLinkboxView()
		{
			// Loads the XAML; the button is bound to the view model's ButtonItems.
			this.InitializeComponent();
		}
	}
}
