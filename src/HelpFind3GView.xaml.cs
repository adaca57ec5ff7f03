using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using System.Runtime.CompilerServices;
using Lleap.Common.Abstractions;
using System.Windows.Input;

namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for HelpFind3GView.xaml
    /// </summary>
    public partial class HelpFind3GView : LleapBaseSpecialIotUserControl
    {
        public HelpFind3GView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hooks the parent window's KeyDown on each Loaded, once: the handler of an earlier Loaded
        /// is taken off first.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).KeyDown -= Window_KeyDown;
            Window.GetWindow(this).KeyDown += Window_KeyDown;
        }

        /// <summary>
        /// Toggles admin mode on a press of F12 that sets F12's toggle state.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12 && (Keyboard.GetKeyStates(Key.F12) & KeyStates.Toggled) > 0)
            {
                if (this.DataContext != null && this.DataContext is HelpFind3GViewModel)
                {
                    (this.DataContext as HelpFind3GViewModel).IsAdminMode = !(this.DataContext as HelpFind3GViewModel).IsAdminMode;
                }
            }
        }
    }
}
