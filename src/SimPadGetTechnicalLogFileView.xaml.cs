/*
 * Code-behind whose constructor only loads the view's XAML through InitializeComponent; the class
 * adds no members of its own.
 */
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadGetTechnicalLogFileView.xaml
    /// </summary>
    public partial class SimPadGetTechnicalLogFileView : LleapBaseSpecialIotUserControl
    {
        public SimPadGetTechnicalLogFileView()
        {
            InitializeComponent();
        }
    }
}
