/*
 * Code-behind for SimMan3GCustomizeView; its constructor only loads the XAML-defined layout via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimMan3GCustomizeView.xaml
    /// </summary>
    public partial class SimMan3GCustomizeView : LleapBaseSpecialIotUserControl
    {
        public SimMan3GCustomizeView()
        {
            InitializeComponent();
        }
    }
}
