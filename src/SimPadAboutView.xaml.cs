namespace ObbeNor
{
	using Lleap.Ui.Base.Bases.UserControls;

	/// <summary>
	/// Interaction logic for SimPadAboutView.xaml
	/// </summary>
	public partial class SimPadAboutView : LleapBaseSpecialIotUserControl
	{
		#region Constructor 
		/// <summary>
		/// Builds the XAML-defined content; the base control supplies the shared styling and
		/// behaviour.
		/// </summary>
		public SimPadAboutView()
        {
			InitializeComponent();
        }
		#endregion
	}
}
