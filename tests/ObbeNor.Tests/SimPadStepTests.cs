using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The control-unit steps through their view models: the parameter steps against the stand-in
	/// control unit, the SSH steps against the stand-in device on 127.0.0.1:22. The Start of the
	/// update-log and technical-log steps names WPF types: the work that it hands on to is run by
	/// name. The Wi-Fi connect job names WPF types and does not run under Mono.
	/// </summary>
	public class SimPadStepTests
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// A Link Box Plus 2 on this machine whose firmware has the age and gender parameters.
		/// </summary>
		private static SimPadDevice Device(string version = "8.2.1")
		{
			return new SimPadDevice(SimPadDeviceTests.Discover("_simlink._tcp", "Lab 3", "linkbox-0003.local", new[] { "ver=" + version, "pf=PT_LINKBOX_PLUS2" }, SimPadDeviceStandIn.Host), ManikinFamilyType.LinkBox, true);
		}

		/// <summary>
		/// Connects to the unit and fetches the About parameters, as SimPadViewModel.Start does.
		/// </summary>
		private static VSCom ConnectWithAboutValues(params VSParameterEnum[] parameters)
		{
			VSCom vscom = ControlUnitLinkTests.Connect();
			ControlUnitLinkTests.RegisterAndWait(vscom.ParameterManager, parameters.Length > 0 ? parameters : SimPadAboutViewModel.AboutVSParametersAgeGender);
			return vscom;
		}

		[Fact]
		public void AboutShowsTheUnitsSerialChannelAgeAndGenderAndKeepsTheLinkForCustomize()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				VSCom vscom = ConnectWithAboutValues();
				var about = new SimPadAboutViewModel(Device(), vscom);

				Assert.Equal("SIM0000001 (LB0000001)", about.SerialNumber);
				Assert.Equal("6 (2.4 GHz)", about.ChannelText);
				Assert.Equal("35 years", about.AgeString);
				Assert.Equal("male", about.GenderString);

				VSParameterManager manager = vscom.ParameterManager;
				about.ChangeCommand.Execute(null);
				about.Stop(StopMethod.Next);
				Assert.Equal(VSConnectionStatus.Connected, manager.Status);

				// Legacy firmware reports the frequency and has no age or gender.
				unit.SetValue("BUWiFiFrequency", "5180");
				ControlUnitLinkTests.RegisterAndWait(manager, SimPadAboutViewModel.AboutVSParametersLegacy);
				var legacy = new SimPadAboutViewModel(Device("5.2.0"), vscom);
				Assert.Equal("36 (5 GHz)", legacy.ChannelText);
				Assert.Equal("Upgrade to get this...", legacy.AgeString);
				legacy.Stop(StopMethod.Next);
				Assert.Equal(VSConnectionStatus.Disconnected, manager.Status);
			}
		}

		[Fact]
		public void CustomizeSendsOnlyTheChangedValuesToTheUnit()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				unit.SetValue("PatientAgeOverride", "70");
				var customize = new SimPadCustomizeViewModel(Device(), ConnectWithAboutValues());
				Assert.False(customize.CanApplyChanges);
				Assert.Equal(0, customize.AgeGroupIndex);
				Assert.Equal(0, customize.PatientGenderIndex);

				customize.LinkBoxName = new string('x', 33);
				Assert.False(customize.CanApplyChanges);
				customize.LinkBoxName = "Ward 5";
				customize.PatientGenderIndex = 1;
				Assert.True(customize.CanApplyChanges);
				customize.ApplyChangesCommand.Execute(null);

				// The gender goes last, so the name has arrived before it.
				Assert.True(SpinWait.SpinUntil(() => unit.GetValue("PatientGenderOverride") == "female", Timeout));
				Assert.Equal("Ward 5", unit.GetValue("LinkBoxName"));
				Assert.Equal("70", unit.GetValue("PatientAgeOverride"));
			}
		}

		[Fact]
		public void SimpleWifiFormSendsTheNetworkAndPasswordAndSimLinkAsAdHocWithoutOne()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				var form = new SimPadDateAndTimeViewModel(Device(), ConnectWithAboutValues());
				Func<string[]> connect = () =>
				{
					int before = unit.Events.Count(e => e == "BUEventConnectToWiFi");
					form.ConnectCommand.Execute(null);
					Assert.True(SpinWait.SpinUntil(() => unit.Events.Count(e => e == "BUEventConnectToWiFi") > before, Timeout));
					return new[] { "BUConnectToSsid", "BUConnectToPassword", "BUConnectToAdhoc" }.Select(unit.GetValue).ToArray();
				};
				Assert.False(form.IsConnectEnabled);

				form.NetworkText = "Ward 3";
				form.PasswordText = "secret";
				Assert.True(form.IsConnectEnabled && form.IsPasswordEnabled);
				Assert.Equal(new[] { "Ward 3", "secret", "False" }, connect());

				form.NetworkText = "SimLink";
				Assert.False(form.IsPasswordEnabled);
				Assert.Equal(new[] { "SimLink", "", "True" }, connect());
			}
		}

		[Fact]
		public void WifiStepTakesTheUnitsNetworkAndChannelAndMovesOnInFlightMode()
		{
			using (var unit = ControlUnitLinkTests.StartUnit())
			{
				var wifi = new SimPadWifiViewModel(Device(), ConnectWithAboutValues());
				Assert.Equal("StandInNet", wifi.NetworkText);
				Assert.False(wifi.IsFlightMode);

				wifi.CurrentNetworkType = SimPadWifiViewModel.WifiNetworkType.CustomSimLink;
				Assert.Equal(6, wifi.CurrentNetworkChannel);
				Assert.True(wifi.IsChannelEnabled && !wifi.IsPasswordEnabled);

				unit.SetValue("BUFlightModeStatus", "0");
				unit.SetValue("BUWiFiState", "20");
				Assert.True(SpinWait.SpinUntil(() => wifi.IsReadyForNext, Timeout));
				Assert.True(wifi.IsFlightMode);
				Assert.Equal(SimPadWifiViewModel.ConnectionStateEnum.FlightMode, wifi.ConnectionState);
			}
		}

		/// <summary>
		/// Runs a log step's download into a new folder and gives every file written. The step joins
		/// the folder and a file's name with a backslash, which on Linux names a file beside the folder.
		/// </summary>
		private static string[] Download(object step)
		{
			SimPadDeviceStandIn.Require();
			string parent = SimPadUploaderTests.NewLocalFolder();
			SimPadUpgradeStepTests.Run(step, "Download", Directory.CreateDirectory(Path.Combine(parent, "logs")).FullName);
			return Directory.GetFiles(parent, "*", SearchOption.AllDirectories);
		}

		[Fact]
		public void UpdateLogStepDownloadsThePlusLogAndEveryPlus2Log()
		{
			var plus = new SimPadDevice(SimPadDeviceTests.Discover("_ssh._tcp", "Pad 1", "simpad-ab0001.local", new[] { "pf=PT_SIMPAD_PLUS" }, SimPadDeviceStandIn.Host), ManikinFamilyType.SimPad, true);

			string log = Assert.Single(Download(new SimPadGetUpdateLogFileViewModel(plus)));
			Assert.EndsWith("_spu-upgrade-stage3.log", log);
			Assert.Contains("SP-20431_", log);
			Assert.Equal(File.ReadAllText("/opt/simpad/var/log/spu-upgrade-stage3.log"), File.ReadAllText(log));

			string[] logs = Download(new SimPadGetUpdateLogFileViewModel(Device()));
			Assert.Equal(new[] { "simpad.log", "simpad.log.1", "spu-upgrade-stage3.log" }, logs.Select(Path.GetFileName).OrderBy(name => name));
			Assert.All(logs, file => Assert.Equal(File.ReadAllText("/opt/simpad/var/log/" + Path.GetFileName(file)), File.ReadAllText(file)));
		}

		[Fact]
		public void TechnicalLogStepGeneratesTheLogOnTheUnitAndDownloadsIt()
		{
			var module = new SimPadDevice(SimPadDeviceTests.Discover("_simmonitor._tcp", "CPU 1", "cpu-module-0042.local", new string[0], SimPadDeviceStandIn.Host), ManikinFamilyType.CPUModule, true);
			var step = new SimPadGetTechnicalLogFileViewModel(module);
			DateTime start = DateTime.UtcNow.AddSeconds(-1);

			SimPadUpgradeStepTests.Run(step, "GenerateLogFile");
			string log = Assert.Single(Download(step));

			// The stand-in unit is this machine, so the file that the unit generated is seen here too.
			Assert.True(File.GetLastWriteTimeUtc("/tmp/spu-sysinfo.dat") >= start);
			Assert.EndsWith("_spu-sysinfo.dat", log);
			Assert.Contains("9.4.1.116-release", File.ReadAllText(log));
		}

		[Fact]
		public void QuaviTecStepWritesTheManikinSerial()
		{
			SimPadDeviceStandIn.Require();
			string serial = "QT-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var step = new SimPadQuaviTecViewModel(Device()) { SerialNumber = serial };

			step.SetSerialNumberCommand.Execute(null);

			Assert.EndsWith("has succeeded.", step.Message);
			Assert.True(step.IsReadyForNext);
			Assert.Contains("LM_MANIKIN_SERIAL=" + serial, File.ReadAllLines("/home/simpad/.nvram"));
		}

		[Fact]
		public void CanConfiguratorStepStartsTheServiceAndLetsTheUserGoOn()
		{
			SimPadDeviceStandIn.Require();
			Func<int> started = () => File.ReadAllLines("/home/simpad/.systemctl-started").Count(unit => unit == "canconfig");
			int before = started();

			var step = new SimPadStartCanConfiguratorViewModel(Device());

			step.Start(CancellationToken.None);

			Assert.Equal(before + 1, started());
			Assert.True(step.IsReadyForNext);
		}
	}
}
