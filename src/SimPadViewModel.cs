/*
 * Drives one wizard step for a SimPad, LinkBox or CPU module found on the network. The static
 * SimPadDetection browses mDNS through Bonjour, keeps one preferred service per host and appends
 * one ManikinInfo per host to the caller's list. For a chosen device, Start runs once per
 * instance: it reads the installer's bundled version, gets the device version from SimPadUploader
 * or by connecting the shared VSCom and registering parameters, then sets the flags the view binds
 * to. Each command stores a ResultEnum in Result and calls Next, so the following step can read
 * what was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VsComLibPort;
using System.Windows;
using MDNSServices;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.VisualBasic.Devices;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Renci.SshNet;
using System.ComponentModel;

namespace ObbeNor
{
	internal class SimPadViewModel : WizardStepWithMessage
	{
		private readonly string title;
		private readonly SimPadDevice device;
		private readonly string deviceTypeName;
		/// <summary>
		/// Read from the CurrentManikinType parameter only on the VSCom path of Start; otherwise it
		/// keeps the int default of 0 when IsForceSimulatorUpdateEnabled is computed.
		/// </summary>
		private int currentManikinType;

		/// <summary>
		/// mDNS service types browsed during detection; SimPadDetection ranks them simlink first,
		/// then simmonitor, then ssh over workstation when several are seen for one host.
		/// </summary>
		internal const string SERVICE_SIMLINK = "_simlink._tcp";
		internal const string SERVICE_WORKSTATION = "_workstation._tcp";
		internal const string SERVICE_SSH = "_ssh._tcp";
		internal const string SERVICE_SIMMONITOR = "_simmonitor._tcp";

		/// <summary>
		/// Starts true and is set false only in Start when the device has no VSCom, where the
		/// version comes from SimPadUploader instead.
		/// </summary>
		private bool isWifiButtonShown = true;
		private bool isButtonColumnShown;
		private bool isForceSimulatorUpdateEnabled;
		private bool isAboutEnabled;
		private bool isCustomizeEnabled;
		private Version deviceVersion = new Version();
		private Version installerVersion = new Version();
		private string upgradeFile;

		/// <summary>
		/// Static so the static detection code can create it in ConnectToBonjour and tear it down
		/// at the end of SimPadDetection; every instance shares it.
		/// </summary>
		private static IMDNSService detectionService;
		private static NetworkInterface[] networkInterfaces;

		VSCom vscom;

		public override string Title
		{
			get
			{
				return title;
			}
		}

		public SimPadDevice SimPadDevice
		{
			get
			{
				return device;
			}
		}

		public string DeviceTypeName
		{
			get
			{
				return deviceTypeName;
			}
		}

		/// <summary>
		/// Cleared before any other work in Start, so later calls return at once even when the
		/// first run ended early through Back or a missing parameter.
		/// </summary>
		private bool first = true;

		public SimPadViewModel(SimPadDevice device)
		{
			deviceTypeName = device.Type.GetDescription();
			title = Localization.Translate("{0} settings", device.Name);
			this.device = device;
		}

		/// <summary>
		/// Used to hide all but the upgrde button when the simpad contains a classic simulator
		/// </summary>
		public bool IsButtonColumnShown
		{
			get { return isButtonColumnShown; }
			// The two warning properties derive their Visibility from this flag, so they are
			// re-announced whenever it changes.
			set
			{
				if (isButtonColumnShown == value)
				{
					return;
				}

				isButtonColumnShown = value;
				NotifyPropertyChanged(() => IsButtonColumnShown);
				NotifyPropertyChanged(() => LinkBoxClassicSimulatorWarning);
				NotifyPropertyChanged(() => SimPadClassicSimulatorWarning);
			}
		}

		public Visibility LinkBoxClassicSimulatorWarning
		{
			get
			{
				// Visible only for a classic device whose button column is hidden and that reports
				// itself as a classic LinkBox; Hidden rather than Collapsed, so the layout space
				// stays reserved.
				if (device.IsClassicDevice && !isButtonColumnShown && device.IsLinkboxClassic)
				{
					return Visibility.Visible;
				}
				return Visibility.Hidden;
			}
		}

		public Visibility SimPadClassicSimulatorWarning
		{
			get
			{
				if (device.IsClassicDevice && !isButtonColumnShown && device.IsSimpadClassic)
				{
					return Visibility.Visible;
				}
				return Visibility.Hidden;
			}
		}

		/// <summary>
		/// Used to hide the Wi-Fi button since connection to it will be broken
		/// when upgrading anyway
		/// </summary>
		public bool IsWifiButtonShown
		{
			get { return isWifiButtonShown; }
			// Unlike the other setters here, this one raises PropertyChanged even when the value
			// is unchanged.
			set
			{
				isWifiButtonShown = value;
				NotifyPropertyChanged(() => IsWifiButtonShown);
			}
		}

		/// <summary>
		/// Used to remove firmware update protection
		/// </summary>
		public bool IsForceSimulatorUpdateEnabled
		{
			get { return isForceSimulatorUpdateEnabled; }
			set
			{
				if (isForceSimulatorUpdateEnabled == value)
				{
					return;
				}

				isForceSimulatorUpdateEnabled = value;
				NotifyPropertyChanged(() => IsForceSimulatorUpdateEnabled);
			}
		}

		/// <summary>
		/// Used to hide the simulator specific detils and show only devices version info
		/// </summary>
		public bool IsAboutEnabled
		{
			get { return isAboutEnabled; }
			set
			{
				if (isAboutEnabled == value)
				{
					return;
				}

				isAboutEnabled = value;
				NotifyPropertyChanged(() => IsAboutEnabled);
			}
		}

		/// <summary>
		/// Used to hide the customize link in combination with isButtonColumnShown so it only appears
		/// when the firmware is of newer versions and no a classic simulator
		/// </summary>
		public bool IsCustomizeEnabled
		{
			get { return isCustomizeEnabled; }
			set
			{
				if (isCustomizeEnabled == value)
				{
					return;
				}

				isCustomizeEnabled = value;
				NotifyPropertyChanged(() => IsCustomizeEnabled);
			}
		}

		public bool IsLinkBox
		{
			// A CPU module has its own ManikinFamilyType, so it reads false here even though Start
			// treats it like a LinkBox.
			get { return device.Type == ManikinFamilyType.LinkBox; }
		}

		public Version DeviceVersion
		{
			get { return deviceVersion; }
			set
			{
				// Version overloads == to compare components, so assigning an equal but separate
				// instance raises no notification.
				if (deviceVersion == value)
				{
					return;
				}

				deviceVersion = value;
				NotifyPropertyChanged(() => DeviceVersion);
			}
		}

		public Version InstallerVersion
		{
			get { return installerVersion; }
			set
			{
				if (installerVersion == value)
				{
					return;
				}

				installerVersion = value;
				NotifyPropertyChanged(() => InstallerVersion);
			}
		}

		public string UpgradeFile
		{
			get { return upgradeFile; }
			set
			{
				if (upgradeFile == value)
				{
					return;
				}

				upgradeFile = value;
				NotifyPropertyChanged(() => UpgradeFile);
			}
		}

		/// <summary>
		/// Checks the Bonjour Windows service through HandleService, offering to start or install
		/// it, then creates the shared detection service for the four service types. Returns false
		/// when starting fails with a message or anything throws (logged); declining either prompt,
		/// or installing, still goes on to create the service, and a running service skips the
		/// prompts.
		/// </summary>
		private static bool ConnectToBonjour()
		{
			try
			{
				switch (HandleService.getStatus)
				{
					case HandleService.ServiceStatus_t.StatusStopped:
						{
							var result = MessageBox.Show(Localization.Translate("Bonjour Service is stopped. Do you want to start it?"), Localization.Translate("Bonjour Service"), MessageBoxButton.OKCancel);
							if (result != MessageBoxResult.OK)
							{
								break;
							}

							var startmsg = HandleService.startService();
							// startService reports failure as a non-null message and success as
							// null.
							if (startmsg != null)
							{
								MessageBox.Show(Localization.Translate("Bonjour Service failed to start: {0}.", startmsg), Localization.Translate("Bonjour Service"), MessageBoxButton.OK);
								return false;
							}
						}
						break;
					case HandleService.ServiceStatus_t.StatusUnknown:
						{
							var result = MessageBox.Show(Localization.Translate("Bonjour Service not installed. Do you want to install it?"), Localization.Translate("Bonjour Service"), MessageBoxButton.OKCancel);
							if (result == MessageBoxResult.OK)
							{
								HandleService.installService();
							}
						}
						break;
				}

				detectionService = MDNSServiceFactory.CreateService(new List<string> { SERVICE_WORKSTATION, SERVICE_SIMLINK, SERVICE_SSH, SERVICE_SIMMONITOR });
				return true;

			}
			catch (Exception e)
			{
				Log.Info(e, "ConnectToBonjour failed");
			}
			return false;
		}

		private static void DisconnectFromBonjour()
		{
			try
			{
				if (detectionService != null)
				{
					detectionService.Disconnect();
				}
			}
			catch (Exception e)
			{
				Log.Info(e, "Disconnecting from Bonjour failed");
			}
		}

		/// <summary>
		/// Runs on the calling thread and blocks it during the browse wait. Appends to
		/// manikinInfoList rather than replacing it; on a Bonjour failure it only reports through
		/// SetMessage and leaves the list untouched.
		/// </summary>
		public static void SimPadDetection(ref List<ManikinInfo> manikinInfoList, SetMessageDelegate SetMessage)
		{
			networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			if (!ConnectToBonjour())
			{
				SetMessage(MessageEnum.Message, Localization.Translate("Unable to connect to Bonjour Service. Please see the log for details."));
				return;
			}

			// This fixed wait is the only time the browser gets to gather responses before
			// ServiceList is read; a device that answers later is not listed.
			Thread.Sleep(4000);

			// Convert all services to a list of objects we can work with as devices
			// The services is in a list of different service types, so we can have the device both as ssh, workstation and/or simlink
			// We therefore need to filter out the relevant ones: simpad, linkbox and cpu-module, and sort those preferring the simlink
			var serviceDict = detectionService.ServiceList;
			var preferredServiceByHost = new Dictionary<string, MDNSServiceItem>();

			var sshCollection = new HashSet<string>();

			foreach (var service in serviceDict)
			{
				var txt = service.Value.TxtArray;
				Log.Info("Discovered: {0} {1} - {2}", service.Key, service.Value.FullName, String.Join(",", txt.ToArray()));
				// Lower-cased so the prefix tests ignore case and so all services from one host
				// share a dictionary key.
				var name = service.Value.HostName.ToLower();
				bool isSimpad = name.StartsWith("simpad");
				bool isLinkBox = name.StartsWith("linkbox") || name.StartsWith("cpu-module");
				// Matches imx8 anywhere in the name; such a host is later typed as LinkBox unless
				// its name also starts with simpad or cpu-module.
				bool isImx8Module = name.Contains("imx8");
				if (!isSimpad && !isLinkBox && !isImx8Module)
				{
					Log.Info("Skipping {0} because it does not contain simpad or linkbox in its name", name);
					continue;
				}
				// A service without addresses yet is skipped entirely, so it neither counts toward
				// ssh support nor becomes a host's preferred service.
				if (service.Value.Addresses.Count == 0)
				{
					Log.Info("Skipping {0} because it there is no IP address yet", name);
					continue;
				}

				// Check if the device has ssh service
				if (service.Value.FullName.Contains(SERVICE_SSH))
				{
					// Tracked apart from the preferred service because the entry kept for the host
					// may be simlink or simmonitor while the device still has ssh.
					sshCollection.Add(name);
				}

				MDNSServiceItem storedService;
				// The first service seen for a host is stored; later ones replace it by rank. A
				// simlink always replaces, a simmonitor replaces anything but a simlink, and an
				// ssh replaces only a workstation. Example arriving as workstation, ssh,
				// simmonitor: workstation is stored, ssh replaces it, simmonitor replaces ssh. If
				// simmonitor comes before ssh, the ssh cannot replace it, so arrival order
				// matters.
				if (!preferredServiceByHost.TryGetValue(name, out storedService))
				{
					// No simpad or linkbox hosts storeed
					preferredServiceByHost.Add(name, service.Value);
				}
				else
				{
					// The name is already stored, consider replacing the entry if this service is better
					if (storedService != null)
					{
						// Has simlink => Override with this one
						if (service.Value.FullName.Contains(SERVICE_SIMLINK) ||
						// No simlink stored - check for simmonitor
						   (service.Value.FullName.Contains(SERVICE_SIMMONITOR) && !storedService.FullName.Contains(SERVICE_SIMLINK)) ||
						// Workstation stored - check for ssh
						   (service.Value.FullName.Contains(SERVICE_SSH) && storedService.FullName.Contains(SERVICE_WORKSTATION)))
						{
							preferredServiceByHost[name] = service.Value;
						}
					}
				}
			}

			foreach (var service in preferredServiceByHost)
			{
				var name = service.Value.HostName.ToLower();
				bool isSimpad = name.StartsWith("simpad");
				bool isCpuModule = name.StartsWith("cpu-module");
				bool hasSSH = sshCollection.Contains(name);

				// A simpad prefix gives SimPad, a cpu-module prefix gives CPUModule, and every
				// other kept host, linkbox or imx8, gives LinkBox.
				var item = new SimPadDevice(service.Value, isSimpad ? ManikinFamilyType.SimPad : isCpuModule ? ManikinFamilyType.CPUModule : ManikinFamilyType.LinkBox, hasSSH);
				string usedBy = deviceUsedBy(service.Value);
				// A device advertising cid=abc is shown as its name plus the translated (used by
				// abc) and passed with a false final argument; an empty or missing cid leaves the
				// name plain and the argument true.
				if (usedBy.Length > 0)
				{
					usedBy = " (" + Localization.Translate("used by ") + usedBy + ")";
				}
				manikinInfoList.Add(new ManikinInfo(item.Name + usedBy, item.Type, item, item.Description, usedBy.Length == 0));
			}
			// Closes the browse once the list is built; a failure here is only logged.
			DisconnectFromBonjour();
		}

		/// <summary>
		/// Returns the text after the first TXT record starting with cid=, or an empty string when
		/// none does.
		/// </summary>
		private static string deviceUsedBy(MDNSServiceItem service)
		{
			foreach (var data in service.TxtArray)
			{
				if (data.StartsWith("cid="))
				{
					return data.Substring(4);
				}
			}
			return "";
		}


		public static Version GetVersion(string version)
		{
			// A version like 7.3.2-41 becomes 7.3.2.41. A four-part version like 9.4.0.116-32 has
			// no room for the number after the dash, so it is read as 9.4.0.116.
			if (version.Contains("-"))
			{
				// Only the part after the first dash is tested; a suffix that isn't a whole
				// number, as in 7.3.2-rc1, is dropped to give 7.3.2.
				string lvl = version.Substring(version.IndexOf("-") + 1);
				if (int.TryParse(lvl, out _) && version.Substring(0, version.IndexOf("-")).Split('.').Length < 4)
				{
					version = version.Replace("-", ".");
				}
				else
				{
					version = version.Substring(0, version.IndexOf("-"));
				}
			}
			// A null argument already throws at Contains, and text that still isn't two to four
			// numeric parts makes the Version constructor throw.
			return new Version(version);
		}

		public VSCom VSCom { get { return vscom; } }

		/// <summary>
		/// Does its work synchronously and ignores the token. When the device lacks VSCom and its
		/// version comes from SimPadUploader, nothing more is queried; when it is a SimPad with
		/// VSCom, or a command-line switch skips the connection, DeviceVersion keeps its current
		/// value, initially 0.0, for the comparisons below.
		/// </summary>
		public override void Start(CancellationToken token)
		{
			if (!first)
			{
				return;
			}
			first = false;

			SetMessage(MessageEnum.Message, Localization.Translate("Retrieving information from {0}", deviceTypeName));

			// Locate installer version
			SetMessage(MessageEnum.DetailOnly, Localization.Translate("Device information: ") + device.Description);

			Version installerVersion;
			string upgradeFileName;
			// Fills InstallerVersion and UpgradeFile from the installer's bundled image for this
			// platform before any device contact.
			SimPadUSBViewModel.InstallerSimPadVersion(device.Platform, out installerVersion, out upgradeFileName);
			InstallerVersion = installerVersion;
			UpgradeFile = upgradeFileName;
			Log.Info("Version number of upgrade file embedded in the program installer: {0}", InstallerVersion);
			SetMessage(MessageEnum.DetailOnly, Localization.Translate("{0} version distributed with this program: {1}", deviceTypeName, InstallerVersion));

			// Query device version
			var ip = device.DeviceAddress.ToString();
			// Without VSCom the version is read by SimPadUploader from the device address, and the
			// Wi-Fi button is hidden.
			if (!device.IsVSComAvailable)
			{
				DeviceVersion = SimPadUploader.GetVersion(device.Platform, ip);
				IsWifiButtonShown = false;
			}
			else
			{
				if (device.Type == ManikinFamilyType.LinkBox || device.Type == ManikinFamilyType.CPUModule)
				{
					// Query info from device
					// Special case: for these commands the connection step is skipped
					bool collectOnlyCanFile = false;
					// Either switch makes Start skip the connection and parameter queries, leaving
					// DeviceVersion and currentManikinType unset; the matching command is
					// triggered at the end of Start.
					foreach (var arg in Environment.GetCommandLineArgs())
					{
						if (arg.Equals("/quaviTec"))
						{
							collectOnlyCanFile = true;
							break;
						}
						if (arg.Equals("/startCanConfigurator"))
						{
							collectOnlyCanFile = true;
							break;
						}
					}

					if (!collectOnlyCanFile)
					{
						// Kept in a field so Stop can disconnect it; the instance is
						// application-wide, so earlier state on it is cleared below before
						// connecting.
						vscom = App.VSCom;
						var waitHandle = new AutoResetEvent(false);
						bool success = false;
						bool stop = false;
						// Repeats connection attempts until one succeeds or the user answers No to
						// the retry question after a timeout or a SocketException.
						while (!success && !stop)
						{
							try
							{
								waitHandle.Reset();
								if (vscom.ParameterManager.Status == VSConnectionStatus.Connected)
								{
									vscom.Disconnect();
								}
								// Reset builds a new parameter manager, so the StatusChanged
								// handler must be attached after it; attached before, it would sit
								// on the discarded manager and the wait below could only end by
								// timeout.
								vscom.Reset();
								vscom.ParameterManager.StatusChanged +=
								(sender, status) =>
								{
									waitHandle.Set();
								};
								vscom.StartConnect(ip);
								success = true;

								bool timeout = false;
								if (vscom.ParameterManager.Status != VSConnectionStatus.Connected)
								{
									// Waits up to 2500 * 10 = 25000 ms, and only when not yet
									// connected. Any status change signals the handle, so a change
									// to a state other than Connected ends the wait early and
									// fails the check below.
									timeout = !waitHandle.WaitOne(2500 * 10); // Linkboxes are being so sllllooowllly, so this must be min. 12 sec.
								}
								Log.Info("Connection timed out: {0}", timeout);
								Log.Info("Connection status: {0}", vscom.ParameterManager.Status);

								success = !timeout && vscom.ParameterManager.Status == VSConnectionStatus.Connected;

								if (!success)
								{
									if (Tools.ShowMessageBox(Properties.Resources.Question_LinkboxConnectionErrorRetry, Properties.Resources.Question_RetryConnection, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
									{
										stop = true;
									}
								}
							}
							catch (SocketException se)
							{
								Log.Error(se, "Could not connect to the manikin");
								if (Tools.ShowMessageBox(Properties.Resources.Question_LinkboxConnectionErrorRetry, Properties.Resources.Question_RetryConnection, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
								{
									stop = true;
								}
							}
						}

						// Returns to the previous wizard step without setting any of the view
						// flags.
						if (stop)
						{
							Back();
							return;
						}

						// Each ParameterChanged removes its parameter and signals when the list is
						// empty; the same handle and list serve both waits below.
						var pendingParameters = new List<VSParameterEnum>
						{
							VSParameterEnum.BUSystemVersion
						};
						vscom.ParameterManager.ParameterChanged +=
						(sender, par, val) =>
						{
							pendingParameters.Remove(par);
							if (!pendingParameters.Any())
							{
								waitHandle.Set();
							}
						};

						// Reset before registering so a signal left over from the connection wait
						// cannot end this wait at once.
						waitHandle.Reset();
						vscom.ParameterManager.Register(VSParameterEnum.BUSystemVersion);
						// The return value is ignored. Whatever is still pending after 10 seconds
						// is detected through pendingParameters.
						waitHandle.WaitOne(10000);
						if (pendingParameters.Any())
						{
							SetMessage(MessageEnum.Message, Localization.Translate("Unable to get all parameters from {0}", deviceTypeName));
							return;
						}

						var versionString = vscom.ParameterManager[VSParameterEnum.BUSystemVersion] as string;
						DeviceVersion = GetVersion(versionString);

						if (DeviceVersion.Major > 7 || (DeviceVersion.Major == 7 && DeviceVersion.Minor >= 4))
						{
							// SimPad version 7.4.0 and up are the first to support age and gender
							device.ParameterVersion = SimPadVersionType.VERSION_AGE_GENDER;
							pendingParameters.AddRange(SimPadAboutViewModel.AboutVSParametersAgeGender.ToList());
							vscom.ParameterManager.Register(SimPadAboutViewModel.AboutVSParametersAgeGender);
						}
						else if (DeviceVersion.Major >= 6)
						{
							// SimPads version 6.0.0 and up are the first to support Wi-Fi
							device.ParameterVersion = SimPadVersionType.VERSION_NEW_WIFI;
							pendingParameters.AddRange(SimPadAboutViewModel.AboutVSParametersWifi.ToList());
							vscom.ParameterManager.Register(SimPadAboutViewModel.AboutVSParametersWifi);
						}
						else
						{
							device.ParameterVersion = SimPadVersionType.VERSION_LEGACY;
							pendingParameters.AddRange(SimPadAboutViewModel.AboutVSParametersLegacy.ToList());
							vscom.ParameterManager.Register(SimPadAboutViewModel.AboutVSParametersLegacy);
						}
						waitHandle.WaitOne(10000);
						// Missing optional parameters are removed from the parameter manager and
						// do not fail the step; the first missing required one ends Start with a
						// message.
						if (pendingParameters.Any()) // It's okay if we got all information except the optional params
						{
							foreach (var par in pendingParameters)
							{
								if (!SimPadAboutViewModel.OptionalVSParams.Contains(par))
								{
									SetMessage(MessageEnum.Message, Localization.Translate("Unable to get all parameters from {0}", deviceTypeName));
									return;
								}
								vscom.ParameterManager.Remove(par);
							}
						}

						currentManikinType = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.CurrentManikinType]);

						// The connection is left open for later steps; Stop disconnects it when
						// the wizard closes.
						vscom.ParameterManager.DisconnectEvents();
					}
				}
			}

			SetMessage(MessageEnum.Message, "");
			SetMessage(MessageEnum.DetailOnly, Localization.Translate("Version of the connected device: {0}", DeviceVersion));

			// diff is only logged. CompareTo ranks a missing component below 0, so 7.4 is less
			// than 7.4.0.
			int diff = DeviceVersion.CompareTo(InstallerVersion);
			Log.Info("Version diff between device version {0} and installer version {1} is: {2}", DeviceVersion, InstallerVersion, diff);

			IsForceSimulatorUpdateEnabled = InstallerVersion == DeviceVersion && (currentManikinType == (int)SimPadManikinType.NOT_DEFINED || currentManikinType == (int)SimPadManikinType.ADV_SKILLTRAINER || currentManikinType == (int)SimPadManikinType.RA_SIM);
			IsAboutEnabled = device.IsVSComAvailable;
			IsCustomizeEnabled = IsAboutEnabled;
			// Set last, and its change notification also refreshes the two classic warnings.
			IsButtonColumnShown = !device.IsClassicDevice;

			// Check for auto-collection commands
			foreach (var arg in Environment.GetCommandLineArgs())
			{
				if (arg.Equals("/collectLinkBoxLogs"))
				{
					// Collect logs without asking anything when connected automatically
					ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
					{
						System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
						{
							GetTechnicalLogFileCommand.Execute(null);
						}));
					}));
					break;
				}

				if (arg.Equals("/quaviTec"))
				{
					ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
					{
						Application.Current.Dispatcher.Invoke(new Action(delegate
						{
							QuaviTecCommand.Execute(null);
						}));
					}));
					break;
				}

				if (arg.Equals("/startCanConfigurator"))
				{
					ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
					{
						Application.Current.Dispatcher.Invoke(new Action(delegate
						{
							StartCanConfiguratorCommand.Execute(null);
						}));
					}));
					break;
				}
			}
		}

		/// <summary>
		/// Which action was chosen, by the user or a switch; Continue stores it before advancing
		/// the wizard.
		/// </summary>
		public enum ResultEnum
		{
			Upgrade,
			DateAndTime,
			GetLogFile,
			GetTechnicalLogFile,
			WiFi,
			AboutLinkBox,
			ForceUpgradeSimulator,
			QuaviTec,
			StartCanConfigurator,
			CustomizeLinkBox
		}

		public ResultEnum Result { get; set; }

		private void Continue(ResultEnum result)
		{
			Result = result;
			Next();
		}

		/// <summary>
		/// Every read creates a new DelegateCommand; the commands below differ only in the
		/// ResultEnum they pass to Continue.
		/// </summary>
		public ICommand UpgradeCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.Upgrade); }, null);
			}
		}

		public ICommand GetLogFileCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.GetLogFile); }, null);
			}
		}

		public ICommand GetTechnicalLogFileCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.GetTechnicalLogFile); }, null);
			}
		}

		public ICommand WiFiCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.WiFi); }, null);
			}
		}

		public ICommand DateAndTimeCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.DateAndTime); }, null);
			}
		}

		public ICommand ForceUpgradeSimulatorCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.ForceUpgradeSimulator); }, null);
			}
		}

		public ICommand StartCanConfiguratorCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.StartCanConfigurator); }, null);
			}
		}

		public ICommand QuaviTecCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.QuaviTec); }, null);
			}
		}

		public ICommand AboutLinkBoxCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.AboutLinkBox); }, null);
			}
		}

		public ICommand CustomizeLinkBoxCommand
		{
			get
			{
				return new DelegateCommand((o) => { Continue(ResultEnum.CustomizeLinkBox); }, null);
			}
		}

		public override void Stop(StopMethod method)
		{
			// A LinkBox will always be disconnected on close, this is just a precaution
			if (method == StopMethod.Close && vscom != null)
			{
				vscom.Disconnect();
			}
			base.Stop(method);
		}
	}
}
