/*
 * Code-behind for the upgrade view, whose constructor only loads the XAML layout through
 * InitializeComponent.
 */
namespace ObbeNor
{
    using System.Windows.Controls;
    using Lleap.Ui.Base.Bases.UserControls;

    /// <summary>
    /// Interaction logic for SimPadUpgradeView.xaml
    /// </summary>
    public partial class SimPadUpgradeView : LleapBaseSpecialIotUserControl
    {
        #region Constructor 
        public SimPadUpgradeView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
