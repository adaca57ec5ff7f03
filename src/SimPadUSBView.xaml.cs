using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadUSBView.xaml
    /// </summary>
    public partial class SimPadUSBView : UserControl
    {
        public SimPadUSBView()
        {
            InitializeComponent();
        }
    }
}
