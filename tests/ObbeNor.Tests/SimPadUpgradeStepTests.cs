/*
 * Drives the upgrade wizard's steps through their view models: the upgrade choice, the LAN copy,
 * the ShockLink upgrade, the forced simulator upgrade and the USB step. They run against the
 * control unit from ControlUnitLinkTests.StartUnit, the SSH host checked by
 * SimPadDeviceStandIn.Require, and the feed server from SimPadImageTests. Run calls a non-public
 * instance method by name and, if it returns a Task, waits for it, so work normally reached
 * through Start or a WPF command runs without a UI; SimPadStepTests uses it too. ClassicLinkBox
 * builds every classic device here, with its address set to the SSH host.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ObbeNor.Properties;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The control-unit upgrade steps, through their view models. Start of SimPadViewModel,
	/// SimPadUpgradeChoiceViewModel and SimPadUpgradeViewModel names WPF types (App, MessageBox) and
	/// does not run under Mono; the work that it hands on to is called here by name.
	/// </summary>
	public class SimPadUpgradeStepTests
	{
		/// <summary>
		/// This bounds every SpinUntil and Wait below; a wait that runs out makes its assertion
		/// fail.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		private static SimPadDevice ClassicLinkBox()
		{
			// As the device tests show, pf=3 gives PT_LINKBOX; the version is 7.3.2 and the device
			// reports SSH.
			return new SimPadDevice(SimPadDeviceTests.Discover("_simlink._tcp", "Lab 2", "linkbox-001234.local", new[] { "ver=7.3.2", "pf=3" }, SimPadDeviceStandIn.Host), ManikinFamilyType.LinkBox, true);
		}

		/// <summary>
		/// Runs a private step of a view model, which Start or a WPF command hands on to, to its end.
		/// </summary>
		internal static void Run(object step, string method, params object[] arguments)
		{
			(step.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(step, arguments) as Task)?.Wait();
		}

		[Fact]
		public void UpgradeButtonHandsItsResultOnThroughNext()
		{
			var step = new SimPadViewModel(ClassicLinkBox());
			bool next = false;
			// The handler sets a local flag, so the assertions after Execute show that NextEvent
			// was raised synchronously.
			step.NextEvent += sender => next = true;

			step.UpgradeCommand.Execute(null);

			// The button records its choice in Result, which a caller reads after Next.
			Assert.Equal(SimPadViewModel.ResultEnum.Upgrade, step.Result);
			Assert.True(next && step.IsReadyForNext);
		}

		[Fact]
		public void UpgradeChoiceOffersTheLocalImageAndTheFeedOnlyWhenNewer()
		{
			string image = Path.Combine(SimPadImageTests.UpdatesFolder, "SimPadLinkBox_classic_9.11.0.5.vs2");
			Directory.CreateDirectory(SimPadImageTests.UpdatesFolder);
			File.Copy(SpuFileHelperTests.BuildImage(Path.GetFileName(image), null, null), image, true);
			try
			{
				using (var server = new SimPadImageTests.LocalHttpServer())
				{
					server.Files["/image.vs2"] = new byte[10];
					server.ServeFeed(("classic", "9.20.0-3", "image.vs2"));
					var older = new SimPadUpgradeChoiceViewModel(new SimPadViewModel(ClassicLinkBox()) { DeviceVersion = new Version(9, 4) }, null);
					var newer = new SimPadUpgradeChoiceViewModel(new SimPadViewModel(ClassicLinkBox()) { DeviceVersion = new Version(9, 30) }, null);

					// CheckVersions is private and reads both the updates folder and the feed
					// server.
					Run(older, "CheckVersions");
					Run(newer, "CheckVersions");

					Assert.True(older.CanUpgrade && older.CanDownload && older.IsInitialized);
					Assert.Equal(image, older.UpgradeFile);
					Assert.Equal(new Version(9, 20, 0, 3), older.DownloadVersion);
					Assert.Equal("", older.DetailsText);
					Assert.False(newer.CanUpgrade || newer.CanDownload);
					// When nothing is offered, the details text says the firmware is up to date;
					// when something is offered, the text stays empty.
					Assert.Equal(Resources.Error_FirmwareUpToDate, newer.DetailsText);
				}
			}
			finally
			{
				File.Delete(image);
			}
		}

		[Fact]
		public void UpgradeChoiceOffersTheShockLinkUpgradeOnlyWhenTheUnitOffersAnUpdate()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				// As Start wires the upgrader, which names App and does not run under Mono.
				var step = new SimPadUpgradeChoiceViewModel(new SimPadViewModel(ClassicLinkBox()), null);
				// Three handlers are wired by hand, the same ones Start would wire: version
				// changed, update version changed and progress.
				step.ShockUpgrader = new ShockLinkUpgrader(ControlUnitLinkTests.Connect());
				step.ShockUpgrader.SubscribeVersionChanged(step.ShockLinkVersionChanged);
				step.ShockUpgrader.SubscribeUpdateVersionChanged(step.ShockLinkUpdateVersionChanged);
				var reported = new ManualResetEventSlim();
				// The progress value comes last, so once it is seen the version and update values
				// have already been handled.
				step.ShockUpgrader.SubscribeProgressChanged(progress => reported.Set());

				step.ShockUpgrader.Start();

				// The unit sends the watched values in order: the version, no update (ffffffff), the progress.
				Assert.True(reported.Wait(Timeout));
				Assert.True(step.LinkboxHasShockLink);
				Assert.False(step.LinkboxCanUpgradeShockLink);
				// A real update version replaces the "no update" value and enables the upgrade,
				// and the text is formatted with that version.
				unit.SetValue("ShockLinkFirmwareUpdateVersion", "1.3.0");
				Assert.True(SpinWait.SpinUntil(() => step.LinkboxCanUpgradeShockLink, Timeout));
				Assert.Equal(string.Format(Resources.UpgradeShockLinkFirmwareFormat, "1.3.0"), step.UpgradeShocklinkText);
			}
		}

		[Fact]
		public void LanUpgradeOfAClassicUnitRunsTheScriptThenInstallsTheImage()
		{
			// Require throws InvalidOperationException when nothing listens on port 22 of the SSH
			// host.
			SimPadDeviceStandIn.Require();
			// A fresh name makes the install record below match only this run's image.
			string name = Guid.NewGuid().ToString("N") + ".vs2";
			string image = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllText(image, "image");
			// Deleting the destination first means the equality check proves CopyByLAN copied the
			// script.
			File.Delete(Constants.SimPadScriptDestination);
			var step = new SimPadUpgradeViewModel(ClassicLinkBox(), new Version(9, 10), new Version(7, 3, 2, 41), image);

			Run(step, "CopyByLAN");

			Assert.Equal(File.ReadAllText(Constants.SimPadScriptSource), File.ReadAllText(Constants.SimPadScriptDestination));
			Assert.Contains("Calling script succeeded: 0", step.Details);
			// The image's text "image" is 5 bytes, and it is expected to land in /data under its
			// own name.
			Assert.Contains("/data/" + name + " 5 bytes", File.ReadAllText("/data/.vs2-installed"));
			Assert.StartsWith("Please wait while updating the", step.Message);
		}

		[Fact]
		public void ShockLinkStepStartsTheUpgradeAndIsDoneAtFullProgress()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				// The upgrader is started before the step and handed to it, which is what the step
				// expects.
				var upgrader = new ShockLinkUpgrader(ControlUnitLinkTests.Connect());
				upgrader.Start();
				SimPadDevice device = ClassicLinkBox();
				var step = new SimPadUpgradeShockLinkViewModel(device, upgrader);

				step.Start(CancellationToken.None);

				// The step asks the unit to enter boot mode; Events records that request.
				Assert.True(SpinWait.SpinUntil(() => Array.IndexOf(unit.Events, "ShockLinkEnterBoot") >= 0, Timeout));
				unit.SetValue("ManikinUpdateProgress", "99");
				// Progress 99 must not finish the step within 500 ms; the step only finishes at
				// 100.
				Assert.False(SpinWait.SpinUntil(() => step.IsReadyForNext, 500));
				unit.SetValue("ManikinUpdateProgress", "100");
				// The done message is built from the device type's description and the device
				// name, "Lab 2".
				string done = string.Format(Resources.UpdatingShockLinkDoneFormat, device.Type.GetDescription(), device.Name);
				Assert.True(SpinWait.SpinUntil(() => step.Message == done, Timeout));
				Assert.True(step.IsReadyForNext);
			}
		}

		[Fact]
		public void ForceUpgradeOffersTheTypesOfTheUnitAndSendsTheChosenOne()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				VSCom vscom = ControlUnitLinkTests.Connect();
				// These parameters are registered first because the step reads the manikin type
				// and the update information from them.
				ControlUnitLinkTests.RegisterAndWait(vscom.ParameterManager, VSParameterEnum.CurrentManikinType, VSParameterEnum.ManikinUpdateInfo, VSParameterEnum.ManikinUpdateInfos, VSParameterEnum.ManikinState, VSParameterEnum.ManikinUpdateProgress);
				var step = new SimPadForceUpgradeSimViewModel(ClassicLinkBox(), vscom);
				step.Start(CancellationToken.None);

				// The unit reports type 255, for which Junior, Mom and NewB are offered. The end of the
				// repair comes through the parameter handler, which names Application: not run here.
				Assert.True(step.ContainsSimJuniorUpdate && step.ContainsSimMomUpdate && step.ContainsSimNewBUpdate && !step.ContainsSimManALSUpdate);
				// The start command stays disabled until a simulator has been selected.
				Assert.False(step.StartForceUpgradeSimulatorCommand.CanExecute(null));
				step.SelectSimulatorCommand.Execute("SimMom");
				Assert.True(step.StartForceUpgradeSimulatorCommand.CanExecute(null));
				step.StartForceUpgradeSimulatorCommand.Execute(null);

				// The unit receives "Manikin=<numeric manikin type>,UpdateType=FORCE".
				string expected = "Manikin=" + (int)SimPadManikinType.SIM_MOM + ",UpdateType=FORCE";
				Assert.True(SpinWait.SpinUntil(() => unit.GetValue("ManikinUpdate") == expected, Timeout));
				Assert.True(step.ProgrammingOngoing);
				// The NewB choice offers the firmware of SIM_NEW_B_ADV, so that is the type asked for.
				step.SelectSimulatorCommand.Execute("SimNewB");
				step.StartForceUpgradeSimulatorCommand.Execute(null);
				expected = "Manikin=" + (int)SimPadManikinType.SIM_NEW_B_ADV + ",UpdateType=FORCE";
				Assert.True(SpinWait.SpinUntil(() => unit.GetValue("ManikinUpdate") == expected, Timeout));

				// ProgrammingProgressFinished is called directly with 99. Afterwards programming
				// is no longer ongoing and the wizard can move on.
				Run(step, "ProgrammingProgressFinished", 99);

				Assert.False(step.ProgrammingOngoing);
				Assert.True(step.IsReadyForNext);
			}
		}

		[Fact]
		public void UsbStepReportsTheDriveAndLetsTheWizardGoOn()
		{
			// The step only reports the drive path and that USB upgrade is disabled; it then lets
			// the wizard go on.
			var step = new SimPadUSBViewModel("E:\\");

			step.Start(CancellationToken.None);

			Assert.Equal("SimPad drive located at E:\\. SimPad upgrade over USB has been disabled.", step.Message);
			Assert.True(step.IsReadyForNext);
		}
	}
}
