using System.Windows.Controls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadGetTechnicalLogFileView.xaml
    /// </summary>
    public partial class SimPadGetTechnicalLogFileView : UserControl
    {
        /// <summary>
        /// Code-behind for the view. All logic is in the view model.
        /// </summary>
        public SimPadGetTechnicalLogFileView()
        {
            InitializeComponent();
        }
    }
}
