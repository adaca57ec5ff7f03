/*
 * Forms the first wizard step, which finds simulators and lets the user pick one. Start resets the
 * step, then runs the network, SimPad and USB-drive detectors in turn into one list and reads any
 * "server=" command-line argument. It hands the list to the UI thread with BeginInvoke. There
 * UpdateManikinSelection refills the bound collection, hooks each entry's selection event and sets
 * the prompt text, and it auto-selects the entry named on the command line once per process. Any
 * selection goes through SelectManikinInfoEvent, which stores ManikinInfo and advances with Next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using ObbeNor.Properties;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Input;
using Lleap.Simulator.Update.Common;
using System.Security.Principal;
using System.Linq.Expressions;
using Lleap.Simulator.Update.Library;

namespace ObbeNor
{
  class DiscoveryViewModel : WizardStepWithMessage
  {
    /// <summary>
    /// Static so the command-line auto-connect happens at most once per process, even when Start
    /// runs again via Try Again.
    /// </summary>
    static bool _haveAutoConnected = false;

    private ManikinInfo manikinInfo;
    /// <summary>
    /// Set to true only by CantFindSimulatorCommand and reset to false by Start.
    /// </summary>
    public bool NeedHelpFindingSimulator = false;

    public override string Title
    {
      get
      {
        return Resources.AppTitle;
      }
    }

    public ICommand CantFindSimulatorCommand
    {
      get
      {
        // Each read builds a new command; executing it clears the selection, flags that help is
        // needed and forces the step forward. It can execute only while IsReadyForNext holds.
        return new DelegateCommand((o) =>
        {
          ManikinInfo = null;
          NeedHelpFindingSimulator = true;
          IsReadyForNext = true;
          Next();
        }, (o) =>
        {
          return IsReadyForNext;
        });
      }
    }

    private ObservableCollection<ManikinInfo> manikinInfoItems = new ObservableCollection<ManikinInfo>();

    public DiscoveryViewModel()
    {
      // Back is disabled because this is the first step, and the apply button is labelled Try
      // Again.
      CanGoBack = false;
      ApplyText = Resources.Button_TryAgain;
      IsNextApply = true;
    }

    public ManikinInfo ManikinInfo
    {
      get
      {
        return manikinInfo;
      }
      set
      {
        if (manikinInfo == value)
        {
          return;
        }
        manikinInfo = value;
        // Any change to a different value, including null, marks the step ready.
        IsReadyForNext = true;
        NotifyPropertyChanged(() => ManikinInfo);
      }
    }

    public ObservableCollection<ManikinInfo> ManikinInfoItems
    {
      get
      {
        return manikinInfoItems;
      }
    }

    void SelectManikinInfoEvent(ManikinInfo mi)
    {
      ManikinInfo = mi;
      Next();
    }

    public override void Start(CancellationToken cancellationToken)
    {
      // Writes the field directly, which bypasses the setter's notification and its IsReadyForNext
      // = true.
      manikinInfo = null;
      NeedHelpFindingSimulator = false;
      Tools.IsError = false;
      var manikinInfoList = new List<ManikinInfo>();

      SetMessage(MessageEnum.Message, Resources.DetectingManikins);
      // Cancellation is checked only here; once detection starts, all detectors run to completion.
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }
      // Blocks for the network response timeout (3000 ms by default) inside FindManikins.
      SimMan3G.SimMan3GDetection(ref manikinInfoList, SetMessage);
      SimPadViewModel.SimPadDetection(ref manikinInfoList, SetMessage);
      SimPadUSBViewModel.HasSimPadAttached(out List<DriveInfo> simPadDrives);
      foreach (DriveInfo drive in simPadDrives)
      {
        manikinInfoList.Add(new ManikinInfo(Localization.Translate("SimPad over USB"), ManikinFamilyType.SimPadUSB, drive.Name, drive.Name, true));
      }

      string commandLineName = null;
      foreach (string arg in Environment.GetCommandLineArgs())
      {
        // When several arguments match, the last one wins; "server=Lab1" gives "Lab1".
        if (arg.StartsWith("server="))
        {
          commandLineName = arg.Substring("server=".Length);
        }
      }
      // The bound ObservableCollection is changed only on the UI thread, hence the dispatcher hop.
      System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<List<ManikinInfo>, string>(UpdateManikinSelection),
                                                                 manikinInfoList,
                                                                 commandLineName);
      // The getter returns a new command instance, so this notification makes bindings fetch it
      // and re-query CanExecute.
      NotifyPropertyChanged(() => CantFindSimulatorCommand);
    }

    void UpdateManikinSelection(List<ManikinInfo> manikinInfoList, string commandLineName)
    {
      ManikinInfo commandLineManikinInfo = null;
      manikinInfoItems.Clear();
      foreach (ManikinInfo manikinInfo in manikinInfoList)
      {
        manikinInfo.SelectManikinInfoEvent += SelectManikinInfoEvent;
        manikinInfoItems.Add(manikinInfo);
        // The match ignores case, and when several entries match, the last one is used.
        if (commandLineName != null &&
            manikinInfo.Name.Equals(commandLineName, StringComparison.InvariantCultureIgnoreCase))
        {
          commandLineManikinInfo = manikinInfo;
        }
      }
      if (ManikinInfoItems.Count > 0)
      {
        if(Environment.CommandLine.Contains("/collectLinkBoxLogs"))
        {
          SetMessage(MessageEnum.Message, Resources.PleaseSelectManikinLogCollect);
        }
        else
        {
          SetMessage(MessageEnum.Message, Resources.PleaseSelectManikin);
        }
        // Ready in both branches, so Try Again stays available when nothing was found.
        IsReadyForNext = true;
      }
      else
      {
        SetMessage(MessageEnum.Message, Resources.Info_NoManikinsFound + "\r\n\r\n" + Resources.Info_MakeSureDevicesAreOnNetwork);
        IsReadyForNext = true;
      }
      if(commandLineManikinInfo != null && !_haveAutoConnected)
      {
        Log.Info("Trying to auto launch connection to simulator");
        IsReadyForNext = true;
        // Queued behind the current dispatcher work, so the list is shown before the step
        // advances.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          SelectManikinInfoEvent(commandLineManikinInfo);
          _haveAutoConnected = true;
        }));
      }
      // DeviceListEmpty has no field of its own, so its change must be announced here.
      NotifyPropertyChanged(() => DeviceListEmpty);
    }

    public bool DeviceListEmpty
    {
      get
      {
        return manikinInfoItems.Count == 0;
      }
    }
  }
}
