// Stand-in for the Windows WLAN API wrapper (NativeWifi) on a PC with no wireless adapter: the client
// lists no interfaces, so nothing is scanned or connected.
namespace NativeWifi
{
	public static class Wlan
	{
		public enum Dot11AuthAlgorithm
		{
			IEEE80211_Open,
			IEEE80211_SharedKey,
			WPA,
			WPA_PSK,
			WPA_None,
			RSNA,
			RSNA_PSK,
		}

		public enum Dot11PhyType
		{
			HRDSSS,
			OFDM,
			ERP,
			HT,
			VHT,
		}

		public enum Dot11BssType
		{
			Independent,
		}

		public enum WlanInterfaceState
		{
			Connected,
			Disconnecting,
			Disconnected,
		}

		public struct Dot11Ssid
		{
			public uint SSIDLength;
			public byte[] SSID;
		}

		public struct WlanAvailableNetwork
		{
			public Dot11Ssid dot11Ssid;
			public Dot11BssType dot11BssType;
			public bool securityEnabled;
			public uint wlanSignalQuality;
			public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
			public Dot11PhyType[] Dot11PhyTypes;
		}

		public struct WlanBssEntry
		{
			/// <summary>
			/// In kHz.
			/// </summary>
			public uint chCenterFrequency;
		}

		public struct WlanConnectionAttributes
		{
			public string profileName;
		}
	}

	public class WlanClient
	{
		/// <summary>
		/// The wireless adapters of this PC: none.
		/// </summary>
		public WlanInterface[] Interfaces { get; } = new WlanInterface[0];

		/// <summary>
		/// One wireless adapter; with none on this PC, nothing makes one.
		/// </summary>
		public class WlanInterface
		{
			private WlanInterface()
			{
			}

			public Wlan.WlanInterfaceState InterfaceState => Wlan.WlanInterfaceState.Disconnected;

			public Wlan.WlanConnectionAttributes CurrentConnection => default(Wlan.WlanConnectionAttributes);

			public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
			{
				return new Wlan.WlanAvailableNetwork[0];
			}

			public Wlan.WlanBssEntry[] GetNetworkBssList(Wlan.Dot11Ssid ssid, Wlan.Dot11BssType bssType, bool securityEnabled)
			{
				return new Wlan.WlanBssEntry[0];
			}

			public void Scan()
			{
			}
		}
	}
}
