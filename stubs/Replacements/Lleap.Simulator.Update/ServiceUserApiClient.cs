// Replacement for the 3G simulator's update-service library (Lleap.Simulator.Update.Common.Services): the
// client of the simulator's service-user API, on the same HTTP API and port (LLEAPSUSPort) as
// ServerObjectHttpClient. Answers that cannot be had are null (or false).
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lleap.Simulator.Update.Library;

namespace Lleap.Simulator.Update.Common.Services.ServiceUserApiClient
{
	public interface IServiceUserApiClient
	{
		Task<bool?> GetServiceUserExistenceAsync();
		Task<bool> CreateServiceUserAsync(string password);
		Task<bool> ChangeUserServicePasswordAsync(string password);
		Task<bool?> GetServiceUserStatusAsync();
		Task<bool?> SetServiceUserStatusAsync(bool active);
		bool IsStrongPassword(string password);
	}

	public class ServiceUserApiClient : IServiceUserApiClient
	{
		private const int MinimumPasswordLength = 8;
		private readonly ApiConnection _api;

		public ServiceUserApiClient(string name, IPAddress ip)
		{
			string port = ConfigurationManager.AppSettings["LLEAPSUSPort"];
			_api = new ApiConnection(ip.ToString(), port == null ? 443 : int.Parse(port));
		}

		public Task<bool?> GetServiceUserExistenceAsync() => Call<bool?>(null, "GetServiceUserExistence");
		public async Task<bool> CreateServiceUserAsync(string password) => await Call<bool?>(false, "CreateServiceUser", password) ?? false;
		public async Task<bool> ChangeUserServicePasswordAsync(string password) => await Call<bool?>(false, "ChangeServiceUserPassword", password) ?? false;

		/// <summary>
		/// Null where the simulator has no service user.
		/// </summary>
		public Task<bool?> GetServiceUserStatusAsync() => Call<bool?>(null, "GetServiceUserStatus");
		public Task<bool?> SetServiceUserStatusAsync(bool active) => Call<bool?>(null, "SetServiceUserStatus", active);

		/// <summary>
		/// At least eight characters, from at least three of: lower case, upper case, digits, others.
		/// </summary>
		public bool IsStrongPassword(string password)
		{
			if (password == null || password.Length < MinimumPasswordLength)
			{
				return false;
			}

			int kinds = new[] { password.Any(char.IsLower), password.Any(char.IsUpper), password.Any(char.IsDigit), password.Any(c => !char.IsLetterOrDigit(c)) }.Count(kind => kind);
			return kinds >= 3;
		}

		private async Task<T> Call<T>(T failed, string operation, params object[] args)
		{
			try
			{
				return await _api.Call<T>(operation, args).ConfigureAwait(false);
			}
			catch (Exception)
			{
				return failed;
			}
		}
	}
}

namespace Lleap.Simulator.Update.Common.Services.ServiceUserApiClient.Models
{
	// Only using lines name this namespace; this empty type makes it exist.
	public static class NamespaceMarker
	{
	}
}
