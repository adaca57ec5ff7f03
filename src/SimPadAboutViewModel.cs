/*
 * Backs the About wizard step for a connected SimPad device by exposing live values from the VSCom
 * parameter manager to the view. The constructor subscribes to ParameterChanged, so every
 * parameter update raises a notification for Parameters, and serial updates also raise one for
 * SerialNumber. ChannelText, AgeString and GenderString pick their source or fallback text from
 * the device's ParameterVersion. ChangeCommand records CustomizeLinkBox as Result and moves the
 * wizard on, and Stop reads that Result to decide whether to keep the VSCom connection.
 */
namespace ObbeNor
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	using Lleap.Ui.Base;
	using Lleap.Ui.Base.Bases;

	internal class SimPadAboutViewModel : WizardStepWithMessage
	{
		private readonly String title;

		public readonly SimPadDevice device;

		private readonly String deviceTypeName;

		public readonly VSCom vscom;

		public String SerialNumber
		{
			get
			{
				// Both lookups use 'as', so a value that is not a string becomes null.
				String baseUnitSerial = Parameters["BUSerial"] as String;
				String simulatorSerial = Parameters["SimulatorSerial"] as String;

				if (String.IsNullOrEmpty(simulatorSerial))
                {
					return baseUnitSerial;
                }
				else
				{
					// Example: simulator serial S1 and base unit serial B1 give "S1 (B1)"; an
					// empty or null simulator serial shows the base unit serial alone.
					return simulatorSerial + " (" + baseUnitSerial + ")";
				}
			}
		}

		// Paramters shown in AboutView.
		public static readonly VSParameterEnum[] AboutVSParametersLegacy = new VSParameterEnum[]
		{
			VSParameterEnum.LinkBoxName,
			VSParameterEnum.BUSerial,
			VSParameterEnum.BUUID,
			VSParameterEnum.BUBuildStamp,
			VSParameterEnum.IOSoftwareVersion,
			VSParameterEnum.BUBoardControllerVersion,
			VSParameterEnum.BUHostName,
			VSParameterEnum.BUHardwareVersion,
			VSParameterEnum.BUWiFiSsid,
			VSParameterEnum.BUWiFiStatus,
			VSParameterEnum.BUWiFiIp,
			VSParameterEnum.BUWiFiFrequency,
			VSParameterEnum.BUWiFiMac,
			VSParameterEnum.BUWiredIp,
			VSParameterEnum.BUWiredMac,
			VSParameterEnum.ManikinState,
			VSParameterEnum.ManikinUpdateProgress,
			VSParameterEnum.ManikinUpdateInfo,
			VSParameterEnum.ManikinUpdateInfos,
			VSParameterEnum.CurrentManikinType
		};

		/// <summary>
		/// Compared with the legacy list, this one swaps BUWiFiStatus and BUWiFiFrequency for
		/// BUWiFiState and BUWiFiChannel, and adds SimulatorSerial, flight mode and PatientWeight;
		/// ChannelText reads the channel on non-legacy devices and the frequency on legacy ones.
		/// </summary>
		public static readonly VSParameterEnum[] AboutVSParametersWifi = new VSParameterEnum[]
		{
			VSParameterEnum.LinkBoxName,
			VSParameterEnum.BUSerial,
			VSParameterEnum.SimulatorSerial,
			VSParameterEnum.BUUID,
			VSParameterEnum.BUBuildStamp,
			VSParameterEnum.IOSoftwareVersion,
			VSParameterEnum.BUBoardControllerVersion,
			VSParameterEnum.BUHostName,
			VSParameterEnum.BUHardwareVersion,
			VSParameterEnum.BUWiFiSsid,
			VSParameterEnum.BUWiFiState,
			VSParameterEnum.BUWiFiIp,
			VSParameterEnum.BUWiFiChannel,
			VSParameterEnum.BUFlightMode,
			VSParameterEnum.BUFlightModeStatus,
			VSParameterEnum.BUWiFiMac,
			VSParameterEnum.BUWiredIp,
			VSParameterEnum.BUWiredMac,
			VSParameterEnum.ManikinState,
			VSParameterEnum.ManikinUpdateProgress,
			VSParameterEnum.ManikinUpdateInfo,
			VSParameterEnum.ManikinUpdateInfos,
			VSParameterEnum.CurrentManikinType,
			VSParameterEnum.PatientWeight
		};

		/// <summary>
		/// Same as the Wi-Fi list plus patient age and gender with their override parameters;
		/// AgeString and GenderString read age and gender only on VERSION_AGE_GENDER devices.
		/// </summary>
		public static readonly VSParameterEnum[] AboutVSParametersAgeGender = new VSParameterEnum[]
		{
			VSParameterEnum.LinkBoxName,
			VSParameterEnum.BUSerial,
			VSParameterEnum.SimulatorSerial,
			VSParameterEnum.BUUID,
			VSParameterEnum.BUBuildStamp,
			VSParameterEnum.IOSoftwareVersion,
			VSParameterEnum.BUBoardControllerVersion,
			VSParameterEnum.BUHostName,
			VSParameterEnum.BUHardwareVersion,
			VSParameterEnum.BUWiFiSsid,
			VSParameterEnum.BUWiFiState,
			VSParameterEnum.BUWiFiIp,
			VSParameterEnum.BUWiFiChannel,
			VSParameterEnum.BUFlightMode,
			VSParameterEnum.BUFlightModeStatus,
			VSParameterEnum.BUWiFiMac,
			VSParameterEnum.BUWiredIp,
			VSParameterEnum.BUWiredMac,
			VSParameterEnum.ManikinState,
			VSParameterEnum.ManikinUpdateProgress,
			VSParameterEnum.ManikinUpdateInfo,
			VSParameterEnum.ManikinUpdateInfos,
			VSParameterEnum.CurrentManikinType,
			VSParameterEnum.PatientWeight,
			VSParameterEnum.PatientAge,
			VSParameterEnum.PatientAgeOverride,
			VSParameterEnum.PatientGender,
			VSParameterEnum.PatientGenderOverride
		};

		public static readonly VSParameterEnum[] OptionalVSParams = new VSParameterEnum[]
		{
			VSParameterEnum.BUFlightModeStatus,
			VSParameterEnum.SimulatorSerial
		};

		public SimPadAboutViewModel(SimPadDevice device, VSCom vscom)
		{
			this.vscom = vscom;
			this.deviceTypeName = Tools.GetDescription(device.Type);
			this.title = Localization.Translate("About {0}", device.Name);
			this.device = device;
			// Subscribe to parameter changes
			this.vscom.ParameterManager.ParameterChanged += this.ParameterManager_ParameterChanged;
		}

		private void ParameterManager_ParameterChanged(Object sender, VSParameterEnum parEnum, Object parValue)
		{
			// Notifying Parameters on any change makes bindings that read through the manager's
			// indexer re-evaluate.
			this.NotifyPropertyChanged(() => Parameters);

			if (parEnum == VSParameterEnum.BUSerial || parEnum == VSParameterEnum.SimulatorSerial)
			{
				// SerialNumber depends on these two parameters only.
				this.NotifyPropertyChanged(() => SerialNumber);
			}
		}

		public String ChannelText
		{
			get
			{
				Int32 channel = 0;
				Int32 freq = 0;
				// The label stays 2.4 GHz unless the channel is above 14 or the frequency is 2500
				// MHz or more.
				String GHz = "2.4 GHz";
				if (this.device.ParameterVersion != SimPadVersionType.VERSION_LEGACY)
				{
					// Non-legacy devices report the channel number directly, and a missing value
					// shows as "-"; example: channel 36 gives "36 (5 GHz)".
					Object channelObj = this.vscom.ParameterManager[VSParameterEnum.BUWiFiChannel];
					if (channelObj == null)
					{
						return "-";
					}
					channel = Convert.ToInt32(channelObj);

					if (channel > 14)
                    {
						GHz = "5 GHz";
                    }
					freq = 5 * (channel - 1) + 2412;
				}
				else
				{
					Object freqObj = this.vscom.ParameterManager[VSParameterEnum.BUWiFiFrequency];
					if (freqObj == null)
					{
						return "-";
					}
					freq = Convert.ToInt32(freqObj);

					if (freq < 2500)
					{
						// Example: 2437 gives (2437 - 2412) / 5 + 1 = 6, shown as "6 (2.4 GHz)".
						channel = (freq - 2412) / 5 + 1;
					}
					else // 5 GHz
					{
						GHz = "5 GHz";
						// Example: 5180 gives (5180 - 5035) / 5 + 7 = 36, shown as "36 (5 GHz)".
						channel = (freq - 5035) / 5 + 7;
					}
				}

				// Integer division truncates toward zero, so a low frequency can give 0 or less;
				// for example, 2400 gives -12 / 5 + 1 = -1, which is raised to 1 here.
				if (channel < 1)
				{
					channel = 1;
				}

				return String.Format("{0} ({1})", channel, GHz);
			}
		}

		public override String Title
		{
			get { return this.title; }
		}

		public SimPadViewModel.ResultEnum Result { get; set; }

		/// <summary>
		/// Result is set before Next so that Stop can read it when deciding whether to disconnect.
		/// </summary>
		private void Continue(SimPadViewModel.ResultEnum result)
		{
			this.Result = result;
			this.Next();
		}

		public ICommand ChangeCommand
		{
			// A new command is created on every read; it ignores its parameter and passes null as
			// the second argument.
			get { return new DelegateCommand(o => { this.Continue(SimPadViewModel.ResultEnum.CustomizeLinkBox); }, null); }
		}

		public String AgeString
		{
			get
			{
				String ageStr;
				if (device.ParameterVersion == SimPadVersionType.VERSION_AGE_GENDER)
				{
					var ageObj = vscom.ParameterManager[VSParameterEnum.PatientAge];
					if (ageObj == null) 
					{
						return "";
					}
					// The invariant culture makes a string such as "2.5" parse the same under any
					// UI culture; any exception from conversion or formatting yields an empty
					// string.
					try
					{
						ageStr = SimPadCustomizeViewModel.GetAgeString(Convert.ToDouble(ageObj, System.Globalization.CultureInfo.InvariantCulture));
					}
					catch (Exception)
					{
						ageStr = "";
					}
				}
				else
				{
					// Devices below VERSION_AGE_GENDER get prompt text instead of an age.
					return "Upgrade to get this...";
				}
				return ageStr;
			}
		}

		public String GenderString
		{
			get {
				if (device.ParameterVersion == SimPadVersionType.VERSION_AGE_GENDER)
                {
					// Gives null when the parameter is null or not a string.
					return vscom.ParameterManager[VSParameterEnum.PatientGender] as String;
                }
				else
                {
					return "Upgrade to get this...";
                }
			}
		}

		public VSParameterManager Parameters => vscom.ParameterManager;

		private String aboutText;
		public String AboutText
		{
			get { return this.aboutText; }
			set
			{
				if (this.aboutText == value)
				{
					return;
				}

				this.aboutText = value;
				this.NotifyPropertyChanged(() => this.AboutText);
			}
		}

		#region IWizardStep stuff
		public override void Start(System.Threading.CancellationToken token)
		{
			// The step has nothing to load, so back and next are enabled as soon as it starts.
			this.CanGoBack = true;
			this.IsReadyForNext = true;
		}

		public override void Stop(StopMethod stopMethod)
		{
			// NotChosen leaves the connection open; any other stop disconnects unless Result is
			// CustomizeLinkBox, which keeps the link up for the customize path.
			if (stopMethod != StopMethod.NotChosen)
			{
				if (this.Result != SimPadViewModel.ResultEnum.CustomizeLinkBox)
				{
					this.vscom.Disconnect();
				}
			}

			base.Stop(stopMethod);
		}
		#endregion
	}
}
