// Replacement for the 3G simulator's update-service library (UpdateService): the simulator's remote object,
// whose work is done on the simulator (stubs/Simulator3G), and the client that reaches it over .NET
// Remoting. Remoting calls block, so the client runs each on the thread pool.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lleap.Simulator.Update.Library;

namespace UpdateService
{
	public abstract class ServerObject : MarshalByRefObject
	{
		public abstract DateTime GetServerTime();
		public abstract string GetPlatform();
		public abstract bool SetNetworkConfiguration(string profile);
		public abstract bool SetNetworkEAPUserData(string profile, string xml);
		public abstract List<Dictionary<string, string>> GetAvailableWifiNetworks();
		public abstract string GetNetworkConfiguration();
		public abstract string GetWin10SOMStatus();
		public abstract string GetSOMImageVersion();
		public abstract string GetSimSWInstallationVersion();
		public abstract bool CheckPhysicalVerification();
		public abstract bool SetRemoteAccess(string pass);
		public abstract bool PlaySound(string path);
		public abstract RunScriptResponseDto RunScript(string script, int timeout);
		public abstract Dictionary<string, string> GetSimulatorCustomSettings();
		public abstract bool IsDiskFilterOn();
		public abstract bool SetSimulatorCustomSettings(Dictionary<string, string> map);
		public abstract void CommitAndReboot();
		public abstract int? GetAvailableDiskSpaceSystemDrivePercentage();
		public abstract int? GetAvailableDiskSpaceConfigDrivePercentage();
		public abstract int? GetAvailableDiskSpaceDataDrivePercentage();
		public abstract void ConnectToWifiProfile(string profile);
	}

	public class ServerObjectHelper : IServerObjectClient
	{
		private readonly ServerObject _server;

		public ServerObjectHelper(ServerObject server)
		{
			_server = server;
		}

		public Task<string> GetPlatform() => Task.Run(() => _server.GetPlatform());
		public Task<bool> SetNetworkConfiguration(string profile) => Task.Run(() => _server.SetNetworkConfiguration(profile));
		public Task<bool> SetNetworkEAPUserData(string profile, string xml) => Task.Run(() => _server.SetNetworkEAPUserData(profile, xml));
		public Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks() => Task.Run(() => _server.GetAvailableWifiNetworks());
		public Task<string> GetNetworkConfiguration() => Task.Run(() => _server.GetNetworkConfiguration());
		public Task<string> GetWin10SOMStatus() => Task.Run(() => _server.GetWin10SOMStatus());
		public Task<string> GetSOMImageVersion() => Task.Run(() => _server.GetSOMImageVersion());
		public Task<string> GetSimSWInstallationVersion() => Task.Run(() => _server.GetSimSWInstallationVersion());
		public Task<bool> CheckPhysicalVerification() => Task.Run(() => _server.CheckPhysicalVerification());
		public Task<bool> SetRemoteAccess(string pass) => Task.Run(() => _server.SetRemoteAccess(pass));
		public Task<bool> PlaySound(string path) => Task.Run(() => _server.PlaySound(path));
		public Task<RunScriptResponseDto> RunScript(string script, int timeout) => Task.Run(() => _server.RunScript(script, timeout));
		public Task<Dictionary<string, string>> GetSimulatorCustomSettings() => Task.Run(() => _server.GetSimulatorCustomSettings());
		public Task<bool> IsDiskFilterOn() => Task.Run(() => _server.IsDiskFilterOn());
		public Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map) => Task.Run(() => _server.SetSimulatorCustomSettings(map));
		public Task CommitAndReboot() => Task.Run(() => _server.CommitAndReboot());
		public Task<int?> GetAvailableDiskSpaceSystemDrivePercentage() => Task.Run(() => _server.GetAvailableDiskSpaceSystemDrivePercentage());
		public Task<int?> GetAvailableDiskSpaceConfigDrivePercentage() => Task.Run(() => _server.GetAvailableDiskSpaceConfigDrivePercentage());
		public Task<int?> GetAvailableDiskSpaceDataDrivePercentage() => Task.Run(() => _server.GetAvailableDiskSpaceDataDrivePercentage());
		public void ConnectToWifiProfile(string profile) => _server.ConnectToWifiProfile(profile);

		/// <summary>
		/// A remoting connection holds nothing of its own: its caller closes the channel.
		/// </summary>
		public void Disconnect() => throw new NotImplementedException();
	}
}
