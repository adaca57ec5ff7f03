/*
 * Runs the wizard step that confirms and starts a firmware upgrade of a SimPad device. Start shows
 * the device details and asks through a modal message box, then either shows manual USB
 * instructions for old firmware or calls CopyByLAN. CopyByLAN drives a SimPadUploader through its
 * steps in order and stops at the first step whose ServerStatus is Error, while
 * UpgradeStatusChanged forwards uploader progress to the detail messages. IsReadyForNext is set at
 * the end of Start.
 */
namespace ObbeNor
{
	using System;
	using System.IO;
	using System.Windows;

	using Lleap.Ui.Base.Bases;

	internal class SimPadUpgradeViewModel : WizardStepWithMessage
	{
		private readonly String title;
		private readonly SimPadDevice device;
		private readonly String deviceTypeName;
		private readonly Version installerVersion;
		private readonly Version deviceVersion;
		private readonly String upgradeFile;
		public override string Title { get { return this.title; } }

		public SimPadUpgradeViewModel(SimPadDevice device, Version installerVersion, Version deviceVersion, String upgradeFile)
		{
			this.installerVersion = installerVersion;
			this.deviceVersion = deviceVersion;
			this.upgradeFile = upgradeFile;
			this.deviceTypeName = Tools.GetDescription(device.Type);
			this.title = Localization.Translate("Preparing {0} for upgrade", device.Name);
			this.device = device;
		}

		public override void Start(System.Threading.CancellationToken token)
		{
			SetMessage(MessageEnum.Message, Localization.Translate("Upgrading {0} device named: {1}", deviceTypeName, device.Name));
			SetMessage(MessageEnum.DetailOnly, Localization.Translate("Device information: ") + device.Description);

			// With an undefined installer version, the question names the upgrade file instead of
			// the two versions.
			String question = SpuFileHelper.IsUndefinedVersion(this.installerVersion)
				? String.Format(Properties.Resources.AreYouSureNoVersionFormat, Path.GetFileName(this.upgradeFile), this.deviceTypeName)
				: Localization.Translate("Are you sure you want to upgrade the connected {0} from version {1} to version {2}?", this.deviceTypeName, this.deviceVersion, this.installerVersion);
			SetMessage(MessageEnum.DetailOnly, question);

			// The message box holds Start until the user answers, and any answer other than OK
			// cancels.
			if (Tools.ShowMessageBox(question, AppTools.ProgramName, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				// Firmware below 1.5 gets manual instructions instead of a network upgrade;
				// example: 0.9 and 1.4 fall here, while 1.5 and 2.0 go on to CopyByLAN.
				if (this.deviceVersion.Major < 1 || (this.deviceVersion.Major < 2 && this.deviceVersion.Minor < 5))
				{
					if (this.device.Type == ManikinFamilyType.LinkBox)
					{
						SetMessage(MessageEnum.Message, Localization.Translate("This version of {0} must be upgraded by copying the upgrade file to an USB drive and inserting it into the {0}. Please copy the file {1}\\SimPad\\simpad-upgrade.vs2 to an USB drive and insert into the {0}. The upgrade process can take up to ten minutes and is done when the two green diodes are continuously on.", this.deviceTypeName, AppTools.ProgramPath));
					}
					else
					{
						SetMessage(MessageEnum.Message, Localization.Translate("This version of {0} must be upgraded by copying the upgrade file to the {0}. Please connect an USB cable between the computer and the {0}. Copy the file {1}\\SimPad\\simpad-upgrade.vs2 to the drive of the {0}. Then eject the drive on the computer and disconnect the USB cable. The upgrade process can take up to ten minutes and is done when the {0} restarts.", this.deviceTypeName, AppTools.ProgramPath));
					}
				}
				else
				{
					this.CopyByLAN();
				}
			}
			else
			{
				SetMessage(MessageEnum.Message, Localization.Translate("Upgrade of {0} was canceled.", this.deviceTypeName));
			}
			// This runs after the confirmed, cancelled and failed paths alike, so the user can
			// move on after any of them.
			this.IsReadyForNext = true;
		}

		void UpgradeStatusChanged(object sender, SimPadServerStatus status, String message)
		{
			// A null message is shown as "<null>".
			SetMessage(MessageEnum.DetailOnly, String.Format("Update status {0}: {1}", status, message ?? "<null>"));
		}
		
		private void CopyByLAN()
		{
			try
			{
				// Six minutes are passed to the uploader as its timeout.
				TimeSpan timeout = TimeSpan.FromMinutes(6);

				string ip = device.DeviceAddress.ToString();
				SimPadUploader uploader = new SimPadUploader(device.Platform, ip, timeout);
				uploader.StatusChanged += UpgradeStatusChanged;

				// Platforms without the Plus flag first receive and run a helper script, while
				// Plus platforms go straight to the upgrade file.
				if (!device.IsPlusPlatform)
				{
					SetMessage(MessageEnum.Message, Localization.Translate("Copying scripts to {0}. Please wait...", deviceTypeName));
					uploader.Upload(device.Platform, Constants.SimPadScriptSource, Constants.SimPadScriptDestination);
					// A ServerStatus check follows each uploader call, and on Error the step shows
					// a failure message and returns without making the later calls.
					if (uploader.ServerStatus == SimPadServerStatus.Error)
					{
						SetMessage(MessageEnum.Message, Localization.Translate("Copyping scripts to {0} has failed. See the log for more information.", deviceTypeName));
						return;
					}

					SetMessage(MessageEnum.Message, Localization.Translate("Running scripts on {0}. Please wait...", deviceTypeName));
					// The script is made executable and then run through sudo bash.
					var command = string.Format("chmod +x {0}; sudo bash {0}", Constants.SimPadScriptDestination);
					Log.Info("Executing command on server: '{0}'", command);
					uploader.RunScript(device.Platform, command);
					if (uploader.ServerStatus == SimPadServerStatus.Error)
					{
						SetMessage(MessageEnum.Message, Localization.Translate("Running scripts on {0} has failed. See the log for more information.", deviceTypeName));
						return;
					}
				}

				SetMessage(MessageEnum.Message, Localization.Translate("Copying upgrade file to {0}. This will take 1-3 minutes. Please wait...", deviceTypeName));
				// The file is stored on the device under its bare file name, which PerformUpgrade
				// then refers to.
				uploader.Upload(device.Platform, this.upgradeFile, Path.GetFileName(this.upgradeFile));
				if (uploader.ServerStatus == SimPadServerStatus.Error)
				{
					SetMessage(MessageEnum.Message, Localization.Translate("Copying upgrade file to {0} has failed. See the log for more information.", deviceTypeName));
					return;
				}

				SetMessage(MessageEnum.Message, Localization.Translate("Starting upgrade of {0}. Please wait...", deviceTypeName));
				uploader.PerformUpgrade(device.Platform, Path.GetFileName(this.upgradeFile));
				if (uploader.ServerStatus == SimPadServerStatus.Error)
				{
					SetMessage(MessageEnum.Message, Localization.Translate("Starting upgrade of {0} has failed. See the log for more information.", deviceTypeName));
					return;
				}

				// Only waiting instructions follow, with different text for LinkBox and for other
				// devices; no further uploader calls are made.
				if(device.Type == ManikinFamilyType.LinkBox)
				{
					SetMessage(MessageEnum.Message, Localization.Translate("Please wait while updating the {0}. This update takes about 10 minutes. The green Power LED will blink while updating. Wait until the LEDs on the {0} are steady green.", deviceTypeName));
				}
				else
				{
					SetMessage(MessageEnum.Message, Localization.Translate("Please wait while updating the {0}. This update takes about 10-30 minutes. Wait until the upper LED is steady green.", deviceTypeName));
				}
				SetMessage(MessageEnum.DetailOnly, Localization.Translate("If the LED starts to blink red, an error has occurred and the device is not updated. It will blink red until the power button is pressed once."));
				SetMessage(MessageEnum.DetailOnly, Localization.Translate("Please use the Get last Update Log option to get the log files from the device."));
			}
			catch (Exception exc)
			{
				// Any exception from the address or the uploader is logged and shown as one
				// generic message, and Start still marks the step ready afterwards.
				Log.Error(exc, "Exception while copying");
				SetMessage(MessageEnum.Message, Localization.Translate("An exception occurred while copying."));
			}
		}
	}
}
