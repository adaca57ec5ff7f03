/*
 * Code-behind for the upgrade choice screen, which only loads its XAML; the view model supplies
 * all behaviour.
 */
using System.Windows;
using System.Windows.Controls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadUpgradeChoiceView.xaml
    /// </summary>
    public partial class SimPadUpgradeChoiceView : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
        public SimPadUpgradeChoiceView()
        {
            this.InitializeComponent();
        }

    }
}
