using System.Collections.Generic;
using System.Net;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using Lleap.Simulator.Update.Common.Services.ServiceUserApiClient;
using ObbeNor;
using Simulator3G;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// Tests against the stand-in simulator on 127.0.0.1, on the ports of the tests' App.config.
	/// </summary>
	public abstract class SimulatorTests : System.IDisposable
	{
		private static readonly int HttpPort = Tools.GetAppSettingOrDefault("LLEAPSUSPort", 0);
		private static readonly int RemotingPort = Tools.GetAppSettingOrDefault("UpdateServicePort", 0);
		protected readonly Simulator simulator = new Simulator();
		private SimulatorHost host;

		public void Dispose()
		{
			host?.Dispose();
		}

		protected void Host(bool http, bool remoting)
		{
			host = new SimulatorHost(simulator, IPAddress.Loopback, http ? HttpPort : 0, remoting ? RemotingPort : 0);
		}
	}

	/// <summary>
	/// SimMan against the stand-in simulator.
	/// </summary>
	public class SimManTests : SimulatorTests
	{
		private SimMan Connect(bool http, bool remoting)
		{
			Host(http, remoting);
			return new SimMan(IPAddress.Loopback, simulator.ComputerName);
		}

		[Fact]
		public async Task OverHttpReadsOSInformationPlatformAndDiskSpace()
		{
			simulator.SystemDriveFreePercentage = 4;
			simulator.ConfigDriveFreePercentage = 55;
			simulator.DataDriveFreePercentage = null;
			SimMan simMan = Connect(http: true, remoting: false);

			Assert.Equal(simulator.OSImage, await simMan.GetOSInformation());
			Assert.Equal(SimMan.PlatformEnum.Win10, await simMan.GetPlatform());
			Assert.Equal(4, await simMan.GetAvailableDiskSpaceSystemDrivePercentage());
			Assert.Equal(55, await simMan.GetAvailableDiskSpaceConfigDrivePercentage());
			Assert.Null(await simMan.GetAvailableDiskSpaceDataDrivePercentage());
		}

		[Fact]
		public async Task CustomSettingsRoundTripWithTheCustomizeScreensValues()
		{
			SimMan simMan = Connect(http: true, remoting: false);

			Assert.True(await simMan.SetSimulatorCustomSettings(new Dictionary<string, string> { { "age", "80" }, { "isMale", "2" } }));

			Dictionary<string, string> settings = await simMan.GetSimulatorCustomSettings();
			Assert.Equal("80", settings["age"]);
			Assert.Equal("2", settings["isMale"]);
		}

		[Fact]
		public async Task NewManikinNameIsTakenOnCommitAndRestart()
		{
			SimMan simMan = Connect(http: true, remoting: false);

			Assert.True(await simMan.SetManikinName("Ward-3"));
			Assert.Equal("SimMan3G", simulator.ComputerName);
			Assert.True(await simMan.CommitAndRestart());

			Assert.Equal("Ward-3", simulator.ComputerName);
			Assert.Equal(1, simulator.Restarts);
		}

		[Fact]
		public async Task WithoutHttpListenerCallsGoOverRemoting()
		{
			SimMan simMan = Connect(http: false, remoting: true);

			Assert.Equal(simulator.OSImage, await simMan.GetOSInformation());
			Assert.True(await simMan.SetRemoteAccess("Remote-Pass1"));
			Assert.Equal("Remote-Pass1", simulator.RemoteAccessPassword);
		}

		[Fact]
		public void WithoutSimulatorNoConnectionIsMade()
		{
			Assert.Throws<RemotingException>(() => new SimMan(IPAddress.Loopback, "absent"));
		}

		[Fact]
		public async Task ServiceUserIsCreatedChangedAndSwitchedOff()
		{
			Connect(http: true, remoting: false);
			var client = new ServiceUserApiClient(simulator.ComputerName, IPAddress.Loopback);

			Assert.False(await client.GetServiceUserExistenceAsync());
			Assert.Null(await client.GetServiceUserStatusAsync());
			Assert.True(await client.CreateServiceUserAsync("Strong-Pass1"));
			Assert.True(await client.GetServiceUserStatusAsync());
			Assert.True(await client.ChangeUserServicePasswordAsync("Other-Pass2"));
			Assert.Equal("Other-Pass2", simulator.ServiceUser.Password);
			Assert.True(await client.SetServiceUserStatusAsync(false));
			Assert.False(await client.GetServiceUserStatusAsync());
		}

		[Fact]
		public void IsStrongPasswordRefusesWeakPasswords()
		{
			var client = new ServiceUserApiClient("absent", IPAddress.Loopback);

			Assert.False(client.IsStrongPassword("password"));
			Assert.False(client.IsStrongPassword("Ab1-"));
			Assert.True(client.IsStrongPassword("Strong-Pass1"));
		}
	}
}
