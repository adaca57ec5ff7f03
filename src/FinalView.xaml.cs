using System.Windows;
using System.Windows.Controls;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for FinalView.xaml
    /// </summary>
    public partial class FinalView : UserControl
    {
        /// <summary>
        /// Generated XAML plumbing; the view has no content of its own beyond what the view model
        /// binds.
        /// </summary>
        public FinalView()
        {
            InitializeComponent();
        }
    }
}
