/*
 * Code-behind whose constructor only loads the control's XAML layout through InitializeComponent,
 * with no logic of its own.
 */
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadGetUpdateLogFile.xaml
    /// </summary>
    public partial class SimPadGetUpdateLogFile : LleapBaseSpecialIotUserControl
    {
        public SimPadGetUpdateLogFile()
        {
            InitializeComponent();
        }
    }
}
