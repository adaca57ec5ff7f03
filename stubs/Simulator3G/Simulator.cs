// Stand-in for a 3G simulator's update service: the simulator's state, with plain answers from it to the
// operations of the remote object (UpdateService.ServerObject) and of the service-user API.
// SimulatorHost serves it over HTTP and .NET Remoting. Sounds are not played and scripts are not run:
// both are only recorded.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Lleap.Simulator.Update.Library;
using UpdateService;

namespace Simulator3G
{
	public class Simulator : ServerObject
	{
		public Action<string> Log { get; set; } = text => { };

		public string Platform { get; set; } = "Win10";
		public string OSImage { get; set; } = "{\"image\":\"Win10 IoT Enterprise\",\"version\":\"10.0.17763\"}";
		public string SOMStatus { get; set; } = "{\"status\":\"OK\",\"temperature\":\"45\"}";
		public int? SystemDriveFreePercentage { get; set; } = 60;
		public int? ConfigDriveFreePercentage { get; set; } = 70;
		public int? DataDriveFreePercentage { get; set; } = 80;
		public Dictionary<string, string> CustomSettings { get; } = new Dictionary<string, string> { { "age", "32766" }, { "isMale", "1" } };
		public string ComputerName { get; set; } = "SimMan3G";

		/// <summary>
		/// The name of the last network configuration, taken on the next restart.
		/// </summary>
		public string PendingComputerName { get; private set; }
		public int Restarts { get; private set; }
		public bool PhysicalVerification { get; set; } = true;
		public bool DiskFilterOn { get; set; }
		public string SoftwareVersion { get; set; } = "8.7.1.0";
		public string RemoteAccessPassword { get; private set; }
		public List<Dictionary<string, string>> WifiNetworks { get; } = new List<Dictionary<string, string>>();
		public string WifiProfile { get; private set; }
		public Dictionary<string, string> EAPUserData { get; } = new Dictionary<string, string>();
		public string LastSound { get; private set; }
		public string LastScript { get; private set; }
		public ServiceUserAccount ServiceUser { get; } = new ServiceUserAccount();

		/// <summary>
		/// Published over remoting for as long as the program runs.
		/// </summary>
		public override object InitializeLifetimeService() => null;

		public override DateTime GetServerTime() => DateTime.UtcNow;
		public override string GetPlatform() => Platform;
		public override string GetSOMImageVersion() => OSImage;
		public override string GetWin10SOMStatus() => SOMStatus;
		public override string GetSimSWInstallationVersion() => SoftwareVersion;
		public override bool CheckPhysicalVerification() => PhysicalVerification;
		public override bool IsDiskFilterOn() => DiskFilterOn;
		public override int? GetAvailableDiskSpaceSystemDrivePercentage() => SystemDriveFreePercentage;
		public override int? GetAvailableDiskSpaceConfigDrivePercentage() => ConfigDriveFreePercentage;
		public override int? GetAvailableDiskSpaceDataDrivePercentage() => DataDriveFreePercentage;
		public override Dictionary<string, string> GetSimulatorCustomSettings() => new Dictionary<string, string>(CustomSettings);
		public override List<Dictionary<string, string>> GetAvailableWifiNetworks() => WifiNetworks;

		public override bool SetSimulatorCustomSettings(Dictionary<string, string> map)
		{
			foreach (var setting in map)
			{
				CustomSettings[setting.Key] = setting.Value;
			}
			return true;
		}

		public override string GetNetworkConfiguration()
		{
			return new XDocument(new XElement("ComputerConfiguration", new XElement("ComputerName", ComputerName))).ToString();
		}

		/// <summary>
		/// A profile that is not XML throws.
		/// </summary>
		public override bool SetNetworkConfiguration(string profile)
		{
			string name = (string)XDocument.Parse(profile).Root.Element("ComputerName");
			PendingComputerName = name ?? PendingComputerName;
			Log("Network configuration set: " + profile);
			return true;
		}

		public override bool SetNetworkEAPUserData(string profile, string xml)
		{
			EAPUserData[profile] = xml;
			return true;
		}

		public override void ConnectToWifiProfile(string profile)
		{
			WifiProfile = profile;
		}

		public override bool SetRemoteAccess(string pass)
		{
			RemoteAccessPassword = pass;
			return true;
		}

		public override bool PlaySound(string path)
		{
			LastSound = path;
			Log("Playing " + path);
			return true;
		}

		public override RunScriptResponseDto RunScript(string script, int timeout)
		{
			LastScript = script;
			Log("Script received:\n" + script);
			return new RunScriptResponseDto { Result = string.Empty, Error = "The stand-in simulator does not run scripts." };
		}

		public override void CommitAndReboot()
		{
			ComputerName = PendingComputerName ?? ComputerName;
			PendingComputerName = null;
			Restarts++;
			Log("Restarted as " + ComputerName);
		}
	}

	/// <summary>
	/// The simulator's service user and the operations of its API.
	/// </summary>
	public class ServiceUserAccount
	{
		public bool Exists { get; set; }
		public bool Active { get; set; }
		public string Password { get; set; }

		public bool GetServiceUserExistence() => Exists;

		public bool? GetServiceUserStatus() => Exists ? Active : (bool?)null;

		public bool CreateServiceUser(string password)
		{
			if (Exists)
			{
				return false;
			}
			Exists = true;
			Active = true;
			Password = password;
			return true;
		}

		public bool ChangeServiceUserPassword(string password)
		{
			if (!Exists)
			{
				return false;
			}
			Password = password;
			return true;
		}

		public bool SetServiceUserStatus(bool active)
		{
			if (!Exists)
			{
				return false;
			}
			Active = active;
			return true;
		}
	}
}
