/*
 * Copies a discovered simulator's IP address to the clipboard when its button is right-clicked.
 * Any exception leads to another try after 250 ms, up to five attempts, and an error box appears
 * if all of them fail.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using ObbeNor.Properties;

namespace ObbeNor
{
  /// <summary>
  /// Interaction logic for DiscoveryView.xaml
  /// </summary>
  public partial class DiscoveryView : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
  {
    public DiscoveryView()
    {
      InitializeComponent();
    }

    private void SimulatorButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      bool success = false;
      // Only an exception counts as failure; a false return from CopyTextToClipboard still ends
      // the loop as a success.
      for (int remainingTries = 5; remainingTries > 0; remainingTries--)
      {
        try
        {
          Button button = (Button)sender;
          if (button.DataContext != null)
          {
            if (button.DataContext is ManikinInfo)
            {
              ManikinInfo manikinInfo = (ManikinInfo)(button.DataContext);
              string ipAddressString = "";
              Tuple<IPAddress, MDNSServices.MDNSServiceItem> value = null;

              // Entries whose Source is not an address/mDNS tuple copy an empty string.
              if (manikinInfo == null || manikinInfo.Source == null || !(manikinInfo.Source is Tuple<IPAddress, MDNSServices.MDNSServiceItem>))
              {
                ipAddressString = "";
              }
              else
              {
                value = (Tuple<IPAddress, MDNSServices.MDNSServiceItem>)manikinInfo.Source;
                ipAddressString = value.Item1.ToString();

                if (value.Item2 != null)
                  ipAddressString = ipAddressString + ":" + value.Item2.Port;
                Log.Info("Found simulator with LLEAPSimulatorUpdateService at " + ipAddressString);
              }
              if (value != null && value.Item2 != null)
                ipAddressString = ipAddressString.Substring(0, ipAddressString.LastIndexOf(":"));
              ClipboardNative.CopyTextToClipboard(ipAddressString);
            }
          }
          success = true;
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Exception when trying to copy to clipboard");
          // Pauses before the next attempt.
          Thread.Sleep(250);
          continue;
        }
        break;
      }
      if (!success)
      {
        // Reached only after five consecutive exceptions.
        MessageBox.Show(Properties.Resources.Error_CopyToClipboard);
      }
    }
  }
}
