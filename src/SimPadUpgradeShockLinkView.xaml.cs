/*
 * Code-behind whose constructor only loads the view's XAML, building its elements; the class adds
 * no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadUpgradeShockLinkView.xaml
    /// </summary>
    public partial class SimPadUpgradeShockLinkView : LleapBaseSpecialIotUserControl
    {
        public SimPadUpgradeShockLinkView()
        {
            InitializeComponent();
        }
    }
}
