// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Library.APIClients): the
// client of the simulator's HTTP API, speaking the wire format of Library.cs in plain HTTP. The security
// options (sec) of the real HTTPS API are not used.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lleap.Simulator.Update.Library.APIClients
{
	public class ServerObjectHttpClient : IServerObjectClient
	{
		private readonly ApiConnection _api;
		private readonly Action<string> _error;

		public ServerObjectHttpClient(string ip, string hostname, int port, string sec, Action<string> info, Action<string> error)
		{
			_api = new ApiConnection(ip, port);
			_error = error;
			info(string.Format("Update-service API of {0} at {1}:{2}", hostname, ip, port));
		}

		public Task<DateTime> GetServerTime() => Call<DateTime>("GetServerTime");
		public Task<string> GetPlatform() => Call<string>("GetPlatform");
		public Task<bool> SetNetworkConfiguration(string profile) => Call<bool>("SetNetworkConfiguration", profile);
		public Task<bool> SetNetworkEAPUserData(string profile, string xml) => Call<bool>("SetNetworkEAPUserData", profile, xml);
		public Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks() => Call<List<Dictionary<string, string>>>("GetAvailableWifiNetworks");
		public Task<string> GetNetworkConfiguration() => Call<string>("GetNetworkConfiguration");
		public Task<string> GetWin10SOMStatus() => Call<string>("GetWin10SOMStatus");
		public Task<string> GetSOMImageVersion() => Call<string>("GetSOMImageVersion");
		public Task<string> GetSimSWInstallationVersion() => Call<string>("GetSimSWInstallationVersion");
		public Task<bool> CheckPhysicalVerification() => Call<bool>("CheckPhysicalVerification");
		public Task<bool> SetRemoteAccess(string pass) => Call<bool>("SetRemoteAccess", pass);
		public Task<bool> PlaySound(string path) => Call<bool>("PlaySound", path);
		public Task<RunScriptResponseDto> RunScript(string script, int timeout) => Call<RunScriptResponseDto>("RunScript", script, timeout);
		public Task<Dictionary<string, string>> GetSimulatorCustomSettings() => Call<Dictionary<string, string>>("GetSimulatorCustomSettings");
		public Task<bool> IsDiskFilterOn() => Call<bool>("IsDiskFilterOn");
		public Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map) => Call<bool>("SetSimulatorCustomSettings", map);
		public Task CommitAndReboot() => Call<object>("CommitAndReboot");
		public Task<int?> GetAvailableDiskSpaceSystemDrivePercentage() => Call<int?>("GetAvailableDiskSpaceSystemDrivePercentage");
		public Task<int?> GetAvailableDiskSpaceConfigDrivePercentage() => Call<int?>("GetAvailableDiskSpaceConfigDrivePercentage");
		public Task<int?> GetAvailableDiskSpaceDataDrivePercentage() => Call<int?>("GetAvailableDiskSpaceDataDrivePercentage");
		public void ConnectToWifiProfile(string profile) => Call<object>("ConnectToWifiProfile", profile).GetAwaiter().GetResult();

		/// <summary>
		/// Releases the HTTP connections; the client is not used afterwards.
		/// </summary>
		public void Disconnect() => _api.Dispose();

		private async Task<T> Call<T>(string operation, params object[] args)
		{
			try
			{
				return await _api.Call<T>(operation, args).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_error(string.Format("{0} failed: {1}", operation, ex.Message));
				throw;
			}
		}
	}
}
