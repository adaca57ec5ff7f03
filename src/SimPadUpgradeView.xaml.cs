namespace ObbeNor
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SimPadUpgradeView.xaml
    /// </summary>
    public partial class SimPadUpgradeView : UserControl
    {
        #region Constructor 
        /// <summary>
        /// Builds the XAML-defined content for the upgrade step.
        /// </summary>
        public SimPadUpgradeView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
