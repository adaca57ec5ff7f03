/*
 * Handles the remote access step's buttons and password box. Each handler hands the work to the
 * SetRemoteAccessViewModel held in DataContext. One button relaunches the application elevated and
 * closes this instance. Another opens a remote desktop session through the view model's static
 * OpenRemoteAccess. Password edits are copied into the view model.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.UserControls;

namespace ObbeNor.RemoteAccess
{
    /// <summary>
    /// Interaction logic for SetRemoteAccessView.xaml
    /// </summary>
    public partial class SetRemoteAccessView : LleapBaseSpecialIotUserControl
    {
        public SetRemoteAccessView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Relaunches the entry assembly through the shell with the runas verb, which asks for
        /// elevation, and passes the server name and flags. This instance shuts down only if
        /// Process.Start returns.
        /// </summary>
        private async void RestartAdminButton_Click(object sender, RoutedEventArgs e)
        {
            await LleapEventHubHandlerService.Instance().SendClickUserInteractionEventAsync(sender as FrameworkElement, GetType());

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.UseShellExecute = true;
            processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
            processStartInfo.FileName = System.Reflection.Assembly.GetEntryAssembly().CodeBase;
            processStartInfo.Arguments = "server=" + (DataContext as SetRemoteAccessViewModel).Name + " /restarted /remoteAccessView";
            processStartInfo.Verb = "runas";
            try
            {
                Process.Start(processStartInfo);
                Application.Current.Shutdown();
            }
            catch (Exception e1)
            {

                // Declining the elevation prompt makes Process.Start throw, so the error is logged
                // and the app keeps running.
                Log.Error(e1, "Error restarting as admin");
            }
        }

        private void OpenRemoteAccessButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            var oldCursor = Cursor;
            try
            {
                Cursor = Cursors.Wait;
                SetRemoteAccessViewModel.OpenRemoteAccess((DataContext as SetRemoteAccessViewModel).Name, RemoteAccessPasswordBox.Password);
            }
            catch (Exception ex)
            {

                Log.Error(ex, "Error opening remote access");
            }

            // Restored after the catch, so the wait cursor clears whether or not opening failed.
            Cursor = oldCursor;
        }

        private void RemoteAccessPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change is copied into RemoteAccessPassword, whose setter re-notifies
            // CanSetPassword and the password strength properties.
            var password = ((Lleap.Ui.Base.Resources.Life.WPFComponents.LifePasswordBox)sender).Password;
            ((SetRemoteAccessViewModel)DataContext).RemoteAccessPassword = password;
        }
    }
}
