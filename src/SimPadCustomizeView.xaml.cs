/*
 * Code-behind for SimPadCustomizeView; its constructor only loads the XAML-defined layout via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadCustomizeView.xaml
    /// </summary>
    public partial class SimPadCustomizeView : LleapBaseSpecialIotUserControl
    {
        public SimPadCustomizeView()
        {
            InitializeComponent();
        }
    }
}
