/*
 * SimulatorTests gives each test a fresh Simulator, since xUnit creates a new class instance per
 * test, and calls Dispose afterwards to stop whatever host Host started. Host serves that
 * simulator on loopback over HTTP, remoting or both, using the LLEAPSUSPort and UpdateServicePort
 * settings. SimManTests uses this base to check that SimMan reads and writes the simulator over
 * either transport and fails to construct when nothing answers.
 */
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading.Tasks;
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
		/// <summary>
		/// A missing setting gives 0, and SimulatorHost then leaves that transport out.
		/// </summary>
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
			// A second call replaces the field, so only the latest host is disposed at the end;
			// tests dispose the previous host themselves before hosting again.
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
			// The host starts before SimMan, because the constructor already contacts the
			// simulator, as WithoutSimulatorNoConnectionIsMade shows by its RemotingException.
			return new SimMan(IPAddress.Loopback, simulator.ComputerName);
		}

		[Fact]
		public async Task OverHttpThePlatformIsWin10OrElseLegacy()
		{
			SimMan simMan = Connect(http: true, remoting: false);

			Assert.Equal(SimMan.PlatformEnum.Win10, await simMan.GetPlatform());
			// Any platform other than Win10, here WinXP, reads as Legacy.
			simulator.Platform = "WinXP";
			Assert.Equal(SimMan.PlatformEnum.Legacy, await simMan.GetPlatform());
		}

		[Fact]
		public async Task NewManikinNameIsTakenOnCommitAndRestart()
		{
			SimMan simMan = Connect(http: true, remoting: false);

			// Setting the name only records it as pending, so ComputerName keeps its old value
			// until the commit.
			Assert.True(await simMan.SetManikinName("Ward-3"));
			Assert.Equal("SimMan3G", simulator.ComputerName);
			Assert.True(await simMan.CommitAndRestart());

			// CommitAndReboot takes the pending name and counts one restart.
			Assert.Equal("Ward-3", simulator.ComputerName);
			Assert.Equal(1, simulator.Restarts);
		}

		[Fact]
		public async Task WithoutHttpListenerCallsGoOverRemoting()
		{
			// The HTTP port is 0, so both calls can succeed only through the remoting object.
			SimMan simMan = Connect(http: false, remoting: true);

			Assert.Equal(simulator.OSImage, await simMan.GetOSInformation());
			Assert.True(await simMan.SetRemoteAccess("Remote-Pass1"));
			Assert.Equal("Remote-Pass1", simulator.RemoteAccessPassword);
		}

		[Fact]
		public async Task ScriptRunLogsTheSimulatorsAnswer()
		{
			SimMan simMan = Connect(http: true, remoting: false);
			// The log length is taken first, so the assertion below sees only what this call
			// writes.
			int logged = StringsAndLoggingTests.ReadLog().Length;

			// BrowseAndApplyScript, which names WPF types, hands the chosen script on to RunScript.
			Assert.True(await (Task<bool>)typeof(SimMan).GetMethod("RunScript", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(simMan, new object[] { "echo ready" }));

			Assert.Equal("echo ready", simulator.LastScript);
			// The simulator's Error text reaches the log in the form "Error = ...".
			Assert.Contains("Error = The stand-in simulator does not run scripts.", StringsAndLoggingTests.ReadLog().Substring(logged));
		}

		[Fact]
		public void WithoutSimulatorNoConnectionIsMade()
		{
			Assert.Throws<RemotingException>(() => new SimMan(IPAddress.Loopback, "absent"));
		}
	}
}
