using Lleap.Ui.Base.Bases.UserControls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadDateAndTimeView.xaml
    /// </summary>
    public partial class SimPadDateAndTimeView : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Code-behind for the simpler Wi-Fi form. All logic is in the view model.
        /// </summary>
        public SimPadDateAndTimeView()
        {
            InitializeComponent();
        }
    }
}
