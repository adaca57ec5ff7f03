/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor
{
    public partial class SimPadView : LleapBaseSpecialIotUserControl
    {
        public SimPadView()
        {
            InitializeComponent();
        }
    }
}
