using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
	/// <summary>
	/// Interaction logic for HelpFindSimulatorsView.xaml
	/// </summary>
	public partial class HelpFindSimulatorsView : LleapBaseSpecialIotUserControl
	{
		public HelpFindSimulatorsView()
		{
			// Loads the XAML; the buttons are bound to the view model's ButtonItems.
			this.InitializeComponent();
		}
	}
}
