/*
 * Lets the user choose a WiFi network name and password for a simulator and sends them to it. The
 * current SSID is read from the parameter manager at construction and kept as the original, so
 * IsConnectEnabled turns true only after the name or password differs. Connect sends the SSID, the
 * password and an ad hoc flag with SetOnServer, then emits the connect event. Parameter changes
 * announce NetworkStatus again, which turns a state code, or a status code on legacy devices, into
 * text.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Windows.Controls;
using ObbeNor.Properties;
using System.Windows;
using System.Threading;
using Lleap.Ui.Base;

namespace ObbeNor
{
	class SimPadDateAndTimeViewModel : WizardStepWithMessage
	{
		readonly string title;
		readonly SimPadDevice device;
		readonly string deviceTypeName;
		readonly VSCom vscom;

		string originalNetworkText;
		string networkText;
		public ObservableCollection<SimPadWifiNetworkItem> Networks => networks;
		const string AdHocNetworkName = "SimLink";

		public override string Title => title;

		ObservableCollection<SimPadWifiNetworkItem> networks = new ObservableCollection<SimPadWifiNetworkItem>();

		/// <summary>
		/// The password is cleared after the name is set, so choosing "SimLink" leaves it as ""
		/// instead of the null that the NetworkText setter assigns.
		/// </summary>
		public void SelectNetwork(SimPadWifiNetworkItem item)
		{
			NetworkText = item.Name;
			PasswordText = "";
		}

		string originalPasswordText = "";
		string passwordText = ""; 

		public SimPadDateAndTimeViewModel(SimPadDevice device, VSCom vscom)
		{
			this.vscom = vscom;

			deviceTypeName = device.Type.GetDescription();
			title = Localization.Translate("Network configuration for {0}", device.Name);

			this.device = device;

			networkText = vscom.ParameterManager[VSParameterEnum.BUWiFiSsid] as string;

			originalNetworkText = networkText;

			this.vscom.ParameterManager.ParameterChanged += ParameterManager_ParameterChanged;

			SetMessage(MessageEnum.Message, Localization.Translate("Connect Simulator to WiFi network:"));
		}

		/// <summary>
		/// Only WiFi status, state and SSID changes refresh bindings; other parameters are ignored.
		/// </summary>
		private void ParameterManager_ParameterChanged(object sender, VSParameterEnum parEnum, object parValue)
		{
			if(parEnum == VSParameterEnum.BUWiFiStatus || parEnum == VSParameterEnum.BUWiFiState)
			{
				NotifyPropertyChanged(() => this.NetworkStatus);
			}
			else if(parEnum == VSParameterEnum.BUWiFiSsid)
			{
				NotifyPropertyChanged(() => this.Parameters);
			}
		}

		public string NetworkText
		{
			get { return networkText; }
			set
			{
				if(networkText == value)
				{
					return;
				}

				networkText = value;
				// The ad hoc network takes no password, so any typed password is dropped.
				if(networkText == AdHocNetworkName)
				{
					PasswordText = null;
				}

				NotifyPropertyChanged(() => this.NetworkText);
				NotifyPropertyChanged(() => this.IsConnectEnabled);
				NotifyPropertyChanged(() => this.IsPasswordEnabled);
				NotifyPropertyChanged(() => this.IsAdhoc);
			}
		}

		public string PasswordText
		{
			get { return passwordText; }
			set
			{
				if(passwordText == value)
				{
					return;
				}

				passwordText = value;
				NotifyPropertyChanged(() => this.PasswordText);
				NotifyPropertyChanged(() => this.IsConnectEnabled);
				NotifyPropertyChanged(() => this.IsPasswordEnabled);
				NotifyPropertyChanged(() => this.IsAdhoc);
			}
		}

		public bool IsConnectEnabled
		{
			get
			{
				// The name must be 1 to 128 characters long, and the name or the password must
				// differ from its original value.
				if(string.IsNullOrEmpty(networkText))
				{
					return false;
				}

				if(networkText.Length > 128)
				{
					return false;
				}

				if(originalNetworkText == networkText && originalPasswordText == passwordText)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// True only for the ad hoc network "SimLink", which takes no password. An empty name
		/// counts as false.
		/// </summary>
		bool IsAdhoc
		{
			get
			{
				if (string.IsNullOrEmpty(networkText))
				{
					return false;
				}

				return networkText == AdHocNetworkName;
			}
		}

		public bool IsPasswordEnabled
		{
			get
			{
				return !IsAdhoc;
			}
		}
		public string NetworkStatus
		{
			get
			{
				// Non-legacy devices report BUWiFiState, read as a NetworkStateEnum, while legacy
				// ones report BUWiFiStatus, read as a BUWiFiStatusEnum. A null value converts to
				// 0, and each read is logged.
				if(device.ParameterVersion != SimPadVersionType.VERSION_LEGACY)
				{
					var intState = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiState]);
					var state = (NetworkStateEnum)intState;
					var stateText = NetworkState.GetDescription(state);

					Log.Info("Network status changed to {0} {1} : {2}", intState, state, stateText);
					return stateText;
				}
				else
				{
					var intState = Convert.ToInt32(vscom.ParameterManager[VSParameterEnum.BUWiFiStatus]);
					var state = (BUWiFiStatusEnum)intState;
					var stateText = BUWifiStatus.GetDescription(state);

					Log.Info("Network status changed to {0} {1} : {2}", intState, state, stateText);
					return stateText;
				}
			}
		}

		public VSParameterManager Parameters => vscom.ParameterManager;

		private void Connect()
		{
			// Recording the sent SSID as the original makes IsConnectEnabled compare later edits
			// against it; the original password is not updated here.
			originalNetworkText = networkText;
			NotifyPropertyChanged(() => IsConnectEnabled);

			vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToSsid, networkText);
			vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToPassword, passwordText);
			vscom.ParameterManager.SetOnServer(VSParameterEnum.BUConnectToAdhoc, IsAdhoc);
			vscom.ParameterManager.EmitEventToServer(VSParameterEnum.BUEventConnectToWiFi);
		}

		public ICommand ConnectCommand
		{
			get
			{
				return new DelegateCommand(o => Connect()); 
			}
		}

		public override void Start(CancellationToken token)
		{
			CanGoBack = true;
			IsReadyForNext = true;
		}

		public override void Stop(StopMethod stopMethod)
		{
			// Any stop other than Back disconnects from the device.
			if(stopMethod != StopMethod.Back)
			{
				// This just means we go forwards back to the list of devices
				vscom.Disconnect();
			}

			base.Stop(stopMethod);
		}
	}
}
