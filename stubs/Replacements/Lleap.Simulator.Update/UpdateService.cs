// Replacement for the 3G simulator's update-service library (UpdateService): the simulator's remote object,
// whose work is done on the simulator (stubs/Simulator3G), and the client that reaches it over .NET
// Remoting. As a remoting proxy call does, each call runs on the caller's thread and hands back a
// completed task, so a refused connection throws from the call.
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

		public Task<string> GetPlatform() => Task.FromResult(_server.GetPlatform());
		public Task<bool> SetNetworkConfiguration(string profile) => Task.FromResult(_server.SetNetworkConfiguration(profile));
		public Task<bool> SetNetworkEAPUserData(string profile, string xml) => Task.FromResult(_server.SetNetworkEAPUserData(profile, xml));
		public Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks() => Task.FromResult(_server.GetAvailableWifiNetworks());
		public Task<string> GetNetworkConfiguration() => Task.FromResult(_server.GetNetworkConfiguration());
		public Task<string> GetWin10SOMStatus() => Task.FromResult(_server.GetWin10SOMStatus());
		public Task<string> GetSOMImageVersion() => Task.FromResult(_server.GetSOMImageVersion());
		public Task<string> GetSimSWInstallationVersion() => Task.FromResult(_server.GetSimSWInstallationVersion());
		public Task<bool> CheckPhysicalVerification() => Task.FromResult(_server.CheckPhysicalVerification());
		public Task<bool> SetRemoteAccess(string pass) => Task.FromResult(_server.SetRemoteAccess(pass));
		public Task<bool> PlaySound(string path) => Task.FromResult(_server.PlaySound(path));
		public Task<RunScriptResponseDto> RunScript(string script, int timeout) => Task.FromResult(_server.RunScript(script, timeout));
		public Task<Dictionary<string, string>> GetSimulatorCustomSettings() => Task.FromResult(_server.GetSimulatorCustomSettings());
		public Task<bool> IsDiskFilterOn() => Task.FromResult(_server.IsDiskFilterOn());
		public Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map) => Task.FromResult(_server.SetSimulatorCustomSettings(map));
		public Task CommitAndReboot()
		{
			_server.CommitAndReboot();
			return Task.CompletedTask;
		}
		public Task<int?> GetAvailableDiskSpaceSystemDrivePercentage() => Task.FromResult(_server.GetAvailableDiskSpaceSystemDrivePercentage());
		public Task<int?> GetAvailableDiskSpaceConfigDrivePercentage() => Task.FromResult(_server.GetAvailableDiskSpaceConfigDrivePercentage());
		public Task<int?> GetAvailableDiskSpaceDataDrivePercentage() => Task.FromResult(_server.GetAvailableDiskSpaceDataDrivePercentage());
		public void ConnectToWifiProfile(string profile) => _server.ConnectToWifiProfile(profile);

		/// <summary>
		/// A remoting connection holds nothing of its own: its caller closes the channel.
		/// </summary>
		public void Disconnect() => throw new NotImplementedException();
	}
}
