/*
 * Describes one device found through mDNS, deriving everything in the constructor from the service
 * item's full name, host name and TXT records. Platform is first guessed from the host name prefix
 * and then replaced by a pf= TXT record, and each assignment goes through the Platform setter,
 * which also resets IsPlusPlatform and IsPlus2Platform. The ver= record picks ParameterVersion,
 * and the final Platform marks plain LinkBox, plain SimPad and unknown platforms as classic. Name
 * and Description give the display text for the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace ObbeNor
{
	public class SimPadDevice
	{
		private SimPadPlatformType platform;

		private MDNSServices.MDNSServiceItem server;
		private MDNSServices.MDNSServiceItemLocation[] deviceAddresses;
		private IPAddress deviceAddress;

		private bool isClassicDevice;
		private bool isSimpadClassic;
		private bool isLinkboxClassic;

		public string Name { get; private set; }

		public Version Version { get; private set; }

		public ManikinFamilyType Type { get; private set; }

		public SimPadVersionType ParameterVersion { get; set; }

		/// <summary>
		/// The constructor also writes this directly, but any later Platform assignment replaces it
		/// with the platform's own answer.
		/// </summary>
		public bool IsPlusPlatform { get; set; }
		public bool IsPlus2Platform { get; set; }
		public bool IsVSComAvailable { get; set; }

		public SimPadPlatformType Platform
		{
			get { return this.platform; }
			set
			{
				// Setting the platform keeps both Plus flags in step with it and overwrites any
				// value set earlier.
				this.platform = value;
				this.IsPlusPlatform = value.IsPlusPlatform();
				this.IsPlus2Platform = value.IsPlus2Platform();
			}
		}

		public SimPadManikinType ManikinType { get; private set; }

		private static readonly Version UnknownVersion = new Version("0.0.0.0");

		public IPAddress DeviceAddress { get { return this.deviceAddress; } set { this.deviceAddress = value; } }

		public string Serial
		{
			get
			{
				try
				{
					string serial = "";
					// A missing serial key gives an empty string, and so does any exception while
					// reading the TXT dictionary.
					if(this.server.TxtDictionary.TryGetValue("serial", out serial))
					{
						return serial;
					}
					else
					{
						return "";
					}
				}
				catch
				{
					return "";
				}
			}
		}

		public bool IsClassicDevice { get { return this.isClassicDevice; } }
		public bool IsSimpadClassic { get { return this.isSimpadClassic; } }
		public bool IsLinkboxClassic { get { return this.isLinkboxClassic; } }

		public SimPadDevice(MDNSServices.MDNSServiceItem server, ManikinFamilyType type, bool hasSSH)
		{
			this.Type = type;
			this.server = server;
			// Check if server has another Service Name ending with "._ssh"
			this.IsPlusPlatform = server.FullName.Contains("_ssh.");
			// Get DNS resolve
			this.deviceAddresses = server.Addresses.ToArray();
			// VSCom counts as available when the full name contains a _simlink. service label.
			this.IsVSComAvailable = server.FullName.Contains("_simlink.");

			// A device with no resolved address cannot be used, so construction fails with a
			// translated message asking the user to retry.
			if (this.deviceAddresses == null || this.deviceAddresses.Count() == 0)
			{
				throw new ApplicationException(Localization.Translate("No addresses available for device '{0}' yet, please try again in a short while.", server.FullName));
			}

			if (type == ManikinFamilyType.SimPad)
			{
				this.IsPlusPlatform = server.FullName.Contains("_ssh.");
			}
			else if(type == ManikinFamilyType.CPUModule)
			{
				// CPU modules count as Plus regardless of their name.
				this.IsPlusPlatform = true;
			}

			// The first resolved address is used as the device address, while Description lists
			// all of them.
			this.deviceAddress = this.deviceAddresses[0].IPAddress;

			this.Version = UnknownVersion;

			string platform = string.Empty;
			string version = string.Empty;
			// In pf, "1" marks a classic SimPad and "3" a classic LinkBox. The ver key is read
			// only when pf is absent, and there text containing "Classic" or a major version below
			// 8 marks a classic SimPad.
			if (server.TxtDictionary.TryGetValue("pf", out platform))
			{
				this.isClassicDevice = platform.Equals("3") || platform.Equals("1");
				this.isSimpadClassic = platform.Equals("1");
				this.isLinkboxClassic = platform.Equals("3");
			}
			else if (server.TxtDictionary.TryGetValue("ver", out version))
			{
				// Firmware version "Classic" or < 8.0.0 is classic device.
				if (version.Contains("Classic"))
				{
					this.isClassicDevice = true;
					this.isSimpadClassic = true;
				}
				else
				{
					Version parsedVersion;
					if (Version.TryParse(version, out parsedVersion) && parsedVersion.Major < 8)
					{
						this.isClassicDevice = true;
						this.isSimpadClassic = true;
					}
				}
			}

			this.ManikinType = SimPadManikinType.NOT_DEFINED;

			// Host names are compared in lower case. For "simpad" and "linkbox", at least three
			// characters must follow the prefix so the index checks below stay in range.
			string hostName = server.HostName.ToLower();
			string simpadName = "simpad";
			string linkBoxName = "linkbox";
			string cpuModuleName = "cpu-module";
			string imx8Name = "imx8";

			// Handle SimPad HW
			if (hostName.StartsWith(simpadName) && hostName.Length >= simpadName.Length + 3)
			{
				// SimPad Plus or Plus-2
				if (hostName[simpadName.Length] == '2')
				{
					// Plus-2:
					this.Platform = SimPadPlatformType.PT_SIMPAD_PLUS2;
					// Example: "simpad2ab" is Plus-2, "simpadxab" is Plus because the second and
					// third characters after the prefix are letters, and "simpad-01" is the plain
					// SimPad.
					this.IsPlusPlatform = true;
				}
				else if(Char.IsLetter(hostName[simpadName.Length + 1]) && Char.IsLetter(hostName[simpadName.Length + 2]))
				{
					this.Platform = SimPadPlatformType.PT_SIMPAD_PLUS;
					this.IsPlusPlatform = true;
				}
				else
				{
					this.Platform = SimPadPlatformType.PT_SIMPAD;
				}
			}
			// Handle Linbox HW
			else if (hostName.StartsWith(linkBoxName) && hostName.Length >= linkBoxName.Length + 3)
			{
				// LinkBox Plus or Plus-2
				if (hostName[linkBoxName.Length] == '2')
				{
					// Plus-2:
					this.Platform = SimPadPlatformType.PT_LINKBOX_PLUS2;
					this.IsPlusPlatform = true;
				}
				else if (Char.IsLetter(hostName[linkBoxName.Length + 1]) && Char.IsLetter(hostName[linkBoxName.Length + 2]))
				{
					this.Platform = SimPadPlatformType.PT_LINKBOX_PLUS;
					this.IsPlusPlatform = true;
				}
				else
				{
					this.Platform = SimPadPlatformType.PT_LINKBOX;
				}
			}
			// Handle CAN CPU-Module
			else if (hostName.StartsWith(cpuModuleName) && hostName.Length >= cpuModuleName.Length + 1)
			{
				// A CPU module needs only one character after the prefix, and a '2' there selects
				// the second module type.
				this.IsPlusPlatform = true;
				// CPU Module or Plus-2
				if (hostName[cpuModuleName.Length] == '2')
				{
					this.Platform = SimPadPlatformType.PT_CAN_CPU_MODULE2;
				}
				else
				{
					this.Platform = SimPadPlatformType.PT_CAN_CPU_MODULE;
				}
			}
			// Check for i.MX8 base CPU module because of missing firmware data in hostname and TXT record.
			else if (hostName.Contains(imx8Name))
			{
				Log.Info("Found " + imx8Name + ", setting as CPU module as base");
				this.IsPlusPlatform = true;
				// Host names containing imx8 are treated as CPU modules, and the caller's SSH flag
				// chooses between the two i.MX8 platform values.
				this.Platform = hasSSH ? SimPadPlatformType.PT_IMX8_MODULE_WITH_SSH : SimPadPlatformType.PT_IMX8_MODULE;
				Log.Info(string.Format("Platform set to {0}", Platform));
			}

			// Read TXT records
			foreach (var record in server.TxtArray)
			{
				if (record.StartsWith("ver="))
				{
					Version version2;
					if (Version.TryParse(record.Substring("ver=".Length), out version2))
					{
						this.Version = version2;
						// Example: 7.4 and 8.0 give VERSION_AGE_GENDER, 6.x and 7.0 to 7.3 give
						// VERSION_NEW_WIFI, and 5.x gives VERSION_LEGACY; without a parsable ver=
						// record, ParameterVersion is not set here.
						if (this.Version.Major > 7 || (this.Version.Major == 7 && this.Version.Minor >= 4))
						{
							this.ParameterVersion = SimPadVersionType.VERSION_AGE_GENDER;
						}
						else
						{
							this.ParameterVersion = this.Version.Major < 6 ? SimPadVersionType.VERSION_LEGACY : SimPadVersionType.VERSION_NEW_WIFI;
						}
					}
				}
				else if (record.StartsWith("manikin="))
				{
					SimPadManikinType mt;
					// A manikin value that does not parse keeps NOT_DEFINED.
					if (Enum.TryParse(record.Substring("manikin=".Length), out mt))
					{
						this.ManikinType = mt;
					}
				}
				else if (record.StartsWith("pf="))
				{
					string platform2 = record.Substring("pf=".Length);

					SimPadPlatformType pt;

					// The value is parsed first as an enum name, then as an integer cast to the
					// enum, and if both fail it becomes PT_UNKNOWN; any of these replaces the
					// platform taken from the host name.
					if (Enum.TryParse(platform2, out pt))
					{
						this.Platform = pt;
						Log.Info(string.Format("Found platform in txt record: {0}", Platform));
					}
					else
					{
						int pti = 0;
						if (int.TryParse(platform2, out pti))
						{
							this.Platform = (SimPadPlatformType)pti;
							Log.Info(string.Format("Found platform in txt record: {0}", Platform));
						}
						else
						{
							this.Platform = SimPadPlatformType.PT_UNKNOWN;
						}
					}
				}
			}

			// These checks only set flags, so a device already marked classic from pf or ver stays
			// classic; an unknown platform counts as a classic SimPad.
			if(SimPadPlatformType.PT_LINKBOX == Platform)
			{
				this.isClassicDevice = true;
				this.isLinkboxClassic = true;
			}
			else if(SimPadPlatformType.PT_SIMPAD == Platform)
			{
				this.isClassicDevice = true;
				this.isSimpadClassic = true;
			}
			else if(SimPadPlatformType.PT_UNKNOWN == Platform)
			{
				this.isClassicDevice = true;
				this.isSimpadClassic = true;
			}

			String name = server.FullName;
			// Example: "Lab box [x1]._simlink._tcp.local" is cut at the first "._" to "Lab box
			// [x1]", and the regex then removes " [x1]", leaving "Lab box".
			int firstIndex = name.IndexOf("._");
			if (firstIndex != -1)
			{
				name = name.Substring(0, firstIndex);
			}

			// Remove the stuff after [] if it is found
			name = Regex.Replace(name, @" \[.+\]", "");

			this.Name = name;
		}

		public string Description
		{
			get
			{
				List<string> desc = new List<string>();
				// LinkBox and CPU module entries start with the manikin type description, followed
				// by every resolved address, all joined with ", ".
				if(this.Type == ManikinFamilyType.LinkBox || this.Type == ManikinFamilyType.CPUModule)
				{
					desc.Add(Tools.GetDescription(ManikinType));
				}
				foreach (MDNSServices.MDNSServiceItemLocation loc in deviceAddresses)
				{
					desc.Add(loc.IPAddress.ToString());
				}
				return String.Join(", ", desc.ToArray());
			}
		}
	}
}
