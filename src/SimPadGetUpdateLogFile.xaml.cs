using System.Windows.Controls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadGetUpdateLogFile.xaml
    /// </summary>
    public partial class SimPadGetUpdateLogFile : UserControl
    {
        /// <summary>
        /// Code-behind for the view. All logic is in the view model.
        /// </summary>
        public SimPadGetUpdateLogFile()
        {
            InitializeComponent();
        }
    }
}
