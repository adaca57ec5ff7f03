/*
 * Code-behind for a WPF user control; it only loads the layout defined in its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadUSBView.xaml
    /// </summary>
    public partial class SimPadUSBView : LleapBaseSpecialIotUserControl
    {
        public SimPadUSBView()
        {
            InitializeComponent();
        }
    }
}
