// Replacement for the Bonjour browsing library (MDNSServices): one service instance found by mDNS, as
// its answers (SRV, TXT and A records) have arrived so far.
using System.Collections.Generic;
using System.Net;

namespace MDNSServices
{
	public class MDNSServiceItem
	{
		public MDNSServiceItem(string fullName)
		{
			FullName = fullName;
			HostName = "";
			TxtArray = new List<string>();
			TxtDictionary = new Dictionary<string, string>();
			Addresses = new List<MDNSServiceItemLocation>();
		}

		/// <summary>
		/// The instance name with its service type and domain, e.g. "Room 1._ssh._tcp.local".
		/// </summary>
		public string FullName { get; private set; }

		/// <summary>
		/// The host that the SRV record names, e.g. "simpadab12.local"; empty until it has arrived.
		/// </summary>
		public string HostName { get; internal set; }

		public string HostNameWithoutDomain
		{
			get
			{
				int dot = HostName.IndexOf('.');
				return dot < 0 ? HostName : HostName.Substring(0, dot);
			}
		}

		public int Port { get; internal set; }

		public List<string> TxtArray { get; internal set; }

		/// <summary>
		/// The TXT strings split at their first '='; a key given twice keeps its first value (RFC 6763).
		/// </summary>
		public Dictionary<string, string> TxtDictionary { get; internal set; }

		public List<MDNSServiceItemLocation> Addresses { get; internal set; }
	}

	public class MDNSServiceItemLocation
	{
		public MDNSServiceItemLocation(IPAddress address)
		{
			IPAddress = address;
		}

		public IPAddress IPAddress { get; private set; }

		public override string ToString()
		{
			return IPAddress.ToString();
		}
	}
}
