/*
 * Tests the help, customize and remote-access view models against a Simulator hosted by
 * SimulatorTests.Host on loopback. Private properties are written by name with Set, and private
 * steps are run by name with SimPadUpgradeStepTests.Run. The simulator object outlives any one
 * host, so a test can dispose the host, change the simulator's state and host it again. Feature
 * flags come from an InMemoryProvider set on the OpenFeature Api.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MDNSServices;
using ObbeNor;
using ObbeNor.FeatureServices;
using ObbeNor.RemoteAccess;
using OpenFeature;
using OpenFeature.Providers.Memory;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The help and 3G screens' view models, against the stand-in simulator. Their commands
	/// that name WPF types (message boxes, the main window) cannot run under Mono: the private steps
	/// behind them are called by name.
	/// </summary>
	public class HelpAnd3GScreenTests : SimulatorTests
	{
		private SimMan3GCustomizeViewModel Customize()
		{
			// Describes the hosted simulator by its current name at the loopback address, with no
			// mDNS item.
			var info = new ManikinInfo(simulator.ComputerName, ManikinFamilyType.SimMan3GFamily, Tuple.Create(IPAddress.Loopback, (MDNSServiceItem)null), "", true);
			return new SimMan3GCustomizeViewModel(info);
		}

		private static void Set(object viewModel, string property, object value)
		{
			// The property must be a non-public instance property; if no such property exists,
			// GetProperty gives null and the call throws.
			viewModel.GetType().GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, value);
		}

		[Fact]
		public async Task HelpListSkipsLegacyManikinsAndShowsJunior2OnlyBehindItsFlag()
		{
			FeaturesManager.Initialize(new FeatureService());
			// Runs false before true, so a list left from an earlier provider cannot satisfy both
			// rounds.
			foreach (bool on in new[] { false, true })
			{
				await Api.Instance.SetProviderAsync(new InMemoryProvider(new Dictionary<string, bool> { { "Junior2Training", on } }));

				var viewModel = new HelpFindSimulatorsViewModel();
				List<string> names = viewModel.ButtonItems.Select(b => b.Name).ToList();

				Assert.Equal(on, names.Contains("SimJunior2"));
				Assert.Empty(names.Intersect(new[] { "SimBaby AIM", "Small Child", "SimNewB Basic", "SimNewB BLS", "Igor 4.7L", "Igor 3.4L", "Unknown manikin" }));
				// Exactly one button carries this name.
				Assert.Single(names, "SimNewB Classic");
				Assert.Contains("ECG Trainer", names);
				Assert.Contains("SimMan ALS", names);
			}

			var help = new HelpFindSimulatorsViewModel();
			// A button's command sets SelectedHelpType: SimMan 3G gives SimMan3G, and SimMom gives
			// Linkbox.
			help.ButtonItems.Single(b => b.Name == "SimMan 3G").ClickCommand.Execute(null);
			Assert.Equal(HelpFindSimulatorsViewModel.HelpFindSimulatorType.SimMan3G, help.SelectedHelpType);
			help.ButtonItems.Single(b => b.Name == "SimMom").ClickCommand.Execute(null);
			Assert.Equal(HelpFindSimulatorsViewModel.HelpFindSimulatorType.Linkbox, help.SelectedHelpType);
			Assert.True(help.IsReadyForNext);
		}

		[Fact]
		public void SimulatorNameMustBeAlphanumericPartsJoinedByHyphens()
		{
			SimMan3GCustomizeViewModel viewModel = Customize();

			viewModel.NewSimulatorName = "Ward-3";
			Assert.Equal(string.Empty, viewModel.NewSimulatorNameError);
			Assert.True(viewModel.CanApplyChanges);

			// A trailing hyphen leaves an empty part, so the name is refused.
			viewModel.NewSimulatorName = "Ward-";
			Assert.NotEqual(string.Empty, viewModel.NewSimulatorNameError);
			Assert.False(viewModel.CanApplyChanges);

			// The simulator's own name is valid but changes nothing, so it cannot be applied.
			viewModel.NewSimulatorName = simulator.ComputerName;
			Assert.False(viewModel.CanApplyChanges);
		}

		[Fact]
		public void AgeGroupAndGenderAreReadAndWrittenAsTheSimulatorsValues()
		{
			Host(http: true, remoting: false);
			SimMan3GCustomizeViewModel viewModel = Customize();
			viewModel.Start(CancellationToken.None);
			// The simulator starts with age 32766 and isMale 1, which both read as index 0.
			Assert.Equal(0, viewModel.AgeGroupIndex);
			Assert.Equal(0, viewModel.PatientGenderIndex);
			Assert.False(viewModel.CanApplyChanges);

			viewModel.AgeGroupIndex = 1;
			viewModel.PatientGenderIndex = 1;
			Assert.True(viewModel.CanApplyChanges);
			// Index 1 for each is written as age 80 and isMale 2, after which CanApplyChanges is
			// false again because nothing differs from the simulator.
			SimPadUpgradeStepTests.Run(viewModel, "ModifySimulatorAgeAndGender");
			Assert.Equal("80", simulator.CustomSettings["age"]);
			Assert.Equal("2", simulator.CustomSettings["isMale"]);
			Assert.False(viewModel.CanApplyChanges);

			viewModel.AgeGroupIndex = 0;
			viewModel.PatientGenderIndex = 0;
			// Index 0 writes back 32766 and 1, which shows the mapping works in both directions.
			SimPadUpgradeStepTests.Run(viewModel, "ModifySimulatorAgeAndGender");
			Assert.Equal("32766", simulator.CustomSettings["age"]);
			Assert.Equal("1", simulator.CustomSettings["isMale"]);
			Assert.Equal(0, viewModel.AgeGroupIndex);
			Assert.Equal(0, viewModel.PatientGenderIndex);
		}

		[Fact]
		public void UnreachableSimulatorShowsTheErrorUntilRetryReachesIt()
		{
			Host(http: true, remoting: false);
			SimMan3GCustomizeViewModel viewModel = Customize();
			viewModel.Start(CancellationToken.None);
			Assert.False(viewModel.ComError);

			// Closing the host makes the retry fail; SpinUntil returns false if Contacting has not
			// cleared within 10 seconds.
			Dispose();
			viewModel.RetryCommand.Execute(null);
			Assert.True(SpinWait.SpinUntil(() => !viewModel.Contacting, 10000));
			Assert.True(viewModel.ComError);

			// Set while no host runs, so the next retry must read it afresh: age 75 maps to index
			// 1, the same group that index 1 writes as 80.
			simulator.CustomSettings["age"] = "75";
			Host(http: true, remoting: false);
			viewModel.RetryCommand.Execute(null);

			Assert.True(SpinWait.SpinUntil(() => !viewModel.Contacting, 10000));
			Assert.False(viewModel.ComError);
			Assert.Equal(1, viewModel.AgeGroupIndex);
		}

		/// <summary>
		/// CanSetPassword and the polling that sets the version and the disk filter do not run under
		/// Mono (WindowsIdentity.Owner, the dispatcher); the values are set as the polling sets them.
		/// </summary>
		[Fact]
		public void DiskFilterAndOpenAccessRulesFollowTheManikinVersion()
		{
			Host(http: true, remoting: false);
			var viewModel = new SetRemoteAccessViewModel(IPAddress.Loopback, simulator.ComputerName);

			// Version 8.7.0 with the filter on still passes verification and leaves open access
			// enabled.
			Set(viewModel, "ManikinLleapVersion", new Version(8, 7, 0));
			Set(viewModel, "FilterStatus", true);
			Assert.True(viewModel.FilterVerification);
			Assert.True(viewModel.IsOpenRemoteAccessEnabled);

			// From 8.7.1 on, the disk filter has to be off for verification to pass.
			Set(viewModel, "ManikinLleapVersion", new Version(8, 7, 1));
			Assert.False(viewModel.FilterVerification);
			Set(viewModel, "FilterStatus", false);
			Assert.True(viewModel.FilterVerification);

			SimPadUpgradeStepTests.Run(viewModel, "RefreshServiceUserStatusAsync");
			// With no service user, GetServiceUserStatus gives null and open access stays
			// disabled.
			Assert.Null(viewModel.IsServiceUserActive);
			Assert.False(viewModel.IsOpenRemoteAccessEnabled);
			// CreateServiceUser makes the user exist and be active, which is what enables open
			// access on the next refresh.
			simulator.ServiceUser.CreateServiceUser("Strong-Pass1");
			SimPadUpgradeStepTests.Run(viewModel, "RefreshServiceUserStatusAsync");
			Assert.True(viewModel.IsOpenRemoteAccessEnabled);
		}

		[Fact]
		public void LegacyProcedureSetsTheRemoteAccessPasswordOnTheSimulator()
		{
			Host(http: true, remoting: false);
			var viewModel = new SetRemoteAccessViewModel(IPAddress.Loopback, simulator.ComputerName);
			viewModel.RemoteAccessPassword = "Remote-Pass1";

			// The legacy step passes the password to the simulator's SetRemoteAccess and reports
			// success in ErrorText.
			SimPadUpgradeStepTests.Run(viewModel, "LegacyRemoteAccessSetProcedure");

			Assert.Equal("Remote-Pass1", simulator.RemoteAccessPassword);
			Assert.Equal(ObbeNor.Properties.Resources.RemotePassSet, viewModel.ErrorText);
		}
	}
}
