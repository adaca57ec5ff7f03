// Replacement for the update-address helper (UnifiedTools_CS): the address of a file on the update server
// for a release or a beta installation. The AutoUpdateServer app setting, where given, names the server
// (scheme, host and port) that takes the place of the one in the address.
using System;
using System.Configuration;

namespace UnifiedTools_CS
{
	public enum AutoUpdateLocationEnum
	{
		NORMAL,
		BETA,
	}

	public static class AutoUpdateURLHelper
	{
		public const string ServerSetting = "AutoUpdateServer";

		/// <summary>
		/// url is the release address, with a "release" folder; for BETA the beta folder stands in its place.
		/// </summary>
		public static string GetURL(string url, AutoUpdateLocationEnum location, string betaFolder)
		{
			var builder = new UriBuilder(url);
			if (location == AutoUpdateLocationEnum.BETA)
			{
				builder.Path = builder.Path.Replace("/release/", "/" + betaFolder + "/");
			}
			string server = ConfigurationManager.AppSettings[ServerSetting];
			if (!string.IsNullOrEmpty(server))
			{
				var serverUri = new Uri(server);
				builder.Scheme = serverUri.Scheme;
				builder.Host = serverUri.Host;
				builder.Port = serverUri.Port;
			}
			return builder.Uri.ToString();
		}
	}
}
