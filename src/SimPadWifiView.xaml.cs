/*
 * Hosts the WiFi settings view and links its PasswordBox, whose Password cannot be bound, to
 * SimPadWifiViewModel both ways. The view model gets a setter that writes into the box, and each
 * key release copies the box back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObbeNor
{
    /// <summary>
    /// Interaction logic for SimPadWifiView.xaml
    /// </summary>
    public partial class SimPadWifiView : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
        public SimPadWifiView()
        {
            this.InitializeComponent();
            this.DataContextChanged += SimPadWifiView_DataContextChanged;
        }


        private void SimPadWifiView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if (this.DataContext is SimPadWifiViewModel)
                {
                    (this.DataContext as SimPadWifiViewModel).PasswordSetter= (txt) => { this.pass.Password = txt; };
                }
            }
        }

        /// <summary>
        /// Expects the DataContext to be a SimPadWifiViewModel.
        /// </summary>
        private void Pass_KeyUp(object sender, KeyEventArgs e)
        {
            (this.DataContext as SimPadWifiViewModel).PasswordText= this.pass.Password;
        }




    }
}
