// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Library): the client
// interface that both transports implement, the script result, and the wire format of the HTTP API.
// Each operation is POST /api/<operation> with a JSON array of its arguments; the answer is 200 with
// {"Value": result}, or another status with the error text.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Lleap.Simulator.Update.Library
{
	public interface IServerObjectClient
	{
		Task<string> GetPlatform();
		Task<bool> SetNetworkConfiguration(string profile);
		Task<bool> SetNetworkEAPUserData(string profile, string xml);
		Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks();
		Task<string> GetNetworkConfiguration();
		Task<string> GetWin10SOMStatus();
		Task<string> GetSOMImageVersion();
		Task<string> GetSimSWInstallationVersion();
		Task<bool> CheckPhysicalVerification();
		Task<bool> SetRemoteAccess(string pass);
		Task<bool> PlaySound(string path);
		Task<RunScriptResponseDto> RunScript(string script, int timeout);
		Task<Dictionary<string, string>> GetSimulatorCustomSettings();
		Task<bool> IsDiskFilterOn();
		Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map);
		Task CommitAndReboot();
		Task<int?> GetAvailableDiskSpaceSystemDrivePercentage();
		Task<int?> GetAvailableDiskSpaceConfigDrivePercentage();
		Task<int?> GetAvailableDiskSpaceDataDrivePercentage();
		void ConnectToWifiProfile(string profile);
		void Disconnect();
	}

	[Serializable]
	public class RunScriptResponseDto
	{
		public string Result { get; set; }

		public string Error { get; set; }
	}

	internal sealed class ApiConnection : IDisposable
	{
		private readonly HttpClient _http;

		public ApiConnection(string host, int port)
		{
			_http = new HttpClient { BaseAddress = new UriBuilder("http", host, port, "/api/").Uri };
		}

		public async Task<T> Call<T>(string operation, params object[] args)
		{
			var json = new JavaScriptSerializer();
			using (var content = new StringContent(json.Serialize(args), Encoding.UTF8, "application/json"))
			using (HttpResponseMessage response = await _http.PostAsync(operation, content).ConfigureAwait(false))
			{
				string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException(string.Format("{0}: {1} {2}", operation, (int)response.StatusCode, text));
				}

				return json.ConvertToType<T>(json.Deserialize<Dictionary<string, object>>(text)["Value"]);
			}
		}

		public void Dispose() => _http.Dispose();
	}
}

namespace Lleap.Simulator.Update.Library.DeviceItems
{
	// Only using lines name this namespace; this empty type makes it exist.
	public static class NamespaceMarker
	{
	}
}
