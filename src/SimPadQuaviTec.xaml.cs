/*
 * Code-behind whose constructor only loads the control's XAML layout through InitializeComponent,
 * with no logic of its own.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;
using System.Windows.Controls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadQuaviTec.xaml
    /// </summary>
    public partial class SimPadQuaviTec : LleapBaseSpecialIotUserControl
    {
        public SimPadQuaviTec()
        {
            InitializeComponent();
        }

    }
}
