using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadUpgradeShockLinkView.xaml
    /// </summary>
    public partial class SimPadUpgradeShockLinkView : UserControl
    {
        public SimPadUpgradeShockLinkView()
        {
            InitializeComponent();
        }
    }
}
