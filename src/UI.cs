/*
 * Serves as the view model for the window-wide commands and display flags. IsNotRunning mirrors
 * the background worker's IsRunning by forwarding its change events, and ShowDetails and
 * ShowAdditionalInformation are plain bindable toggles. The commands open the log file or folder,
 * the network connections panel, a console running ipconfig, the documentation viewer or a single
 * About window, or close the window passed as the parameter.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ObbeNor.Properties;

namespace ObbeNor
{
  public class UI : NotifyPropertyChangedBase
  {
    public UI()
    {
      // Reading Instance here also creates the background worker and starts its thread.
      BackgroundThread.Instance.PropertyChanged += BackgroundThread_PropertyChanged;
    }

    private void BackgroundThread_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // IsNotRunning is computed from the worker, so its change is announced only when IsRunning
      // changes.
      if (e.PropertyName == "IsRunning")
      {
        NotifyPropertyChanged(() => IsNotRunning);
      }
    }

    public bool IsNotRunning
    {
      get
      {
        return !BackgroundThread.Instance.IsRunning;
      }
    }

    private bool showDetails;

    public bool ShowDetails
    {
      get
      {
        return showDetails;
      }
      set
      {
        if (showDetails == value)
        {
          return;
        }
        showDetails = value;
        NotifyPropertyChanged(() => ShowDetails);
      }
    }

    private void OpenLogFile()
    {
      // Opens the log file itself, leaving the shell to pick the program.
      Process.Start(Log.FilePath);
    }

    public ICommand OpenLogFileCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          OpenLogFile();
        });
      }
    }

    private void OpenLogFolder()
    {
      Process.Start(Path.GetDirectoryName(Log.FilePath));
    }

    public ICommand OpenLogFolderCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          OpenLogFolder();
        });
      }
    }

    private void WindowsNetworkConnections()
    {
      // Opens the Windows Network Connections control panel.
      Process.Start("ncpa.cpl");
    }

    public ICommand WindowsNetworkConnectionsCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          WindowsNetworkConnections();
        });
      }
    }

    private void WindowsIPConfiguration()
    {
      // "/k" keeps the console open after "ipconfig /all" prints, so the user can read it.
      Process.Start("cmd", @"/k ""ipconfig /all""");
    }

    public ICommand WindowsIPConfigurationCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          WindowsIPConfiguration();
        });
      }
    }

    private void ConfigurationGuide()
    {
      string doc = "manikinUpdateHelp";
      // Without the documentation viewer its registry key or Path value is absent, and there is
      // nothing to open.
      var folder = Lleap.Common.Abstractions.RegistryAccessor.LocalMachine.OpenSubKey(@"Software\Zalrevel Medical\Zalrevel DOcumentation Viewer", false)?.GetValue("Path", null);
      if (folder == null)
      {
        Log.Info("The documentation viewer is not installed");
        return;
      }
      // Starts the viewer with "doc=manikinUpdateHelp" as its argument.
      string exe = Path.Combine(folder.ToString(),
                                "DocumentationViewer.exe");
      var args = "doc=" + doc;
      var procStartInfo = new ProcessStartInfo
      {
        FileName = exe,
        Arguments = args
      };
      Process.Start(procStartInfo);
    }

    public ICommand ConfigurationGuideCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
           ConfigurationGuide();
        });
      }
    }

    private AboutView window;

    private void About()
    {
      // Only one About window exists at a time; a second request brings the open one forward.
      if (window != null)
      {
        window.Activate();
        return;
      }

      window = new AboutView();
      window.DataContext = new AboutViewModel();
      // Clearing the field on close lets the next request create a new window.
      window.Closed += (object o, System.EventArgs e) => {
         window = null;
      };
      // Owned by the main window so it stays above it and closes with it.
      window.Owner = Application.Current.MainWindow;
      window.Show();
    }

    public ICommand AboutCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          About();
        });
      }
    }

    public string AboutText
    {
      get
      {
        return AppTools.AboutText;
      }
    }

    private bool showAdditionalInformation;

    public bool ShowAdditionalInformation
    {
      get
      {
        return showAdditionalInformation;
      }
      set
      {
        if (showAdditionalInformation == value)
        {
          return;
        }
        showAdditionalInformation = value;
        NotifyPropertyChanged(() => ShowAdditionalInformation);
      }
    }
    

    private void CloseWindow(Window w)
    {
      if (w != null)
      {
        w.Close();
      }
    }

    public ICommand CloseWindowCommand
    {
      get
      {
        return new DelegateCommand((o) =>
        {
          // Anything other than a Window, including null, is ignored.
          CloseWindow(o as Window);
        });
      }
    }
  }
}
