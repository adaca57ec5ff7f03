// Replacement for the Bonjour browsing library (MDNSServices): browses service types over mDNS through
// Makaretu.Dns.Multicast and gathers each instance's PTR, SRV, TXT and A answers into an MDNSServiceItem.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Makaretu.Dns;

namespace MDNSServices
{
	public interface IMDNSService
	{
		Dictionary<string, MDNSServiceItem> ServiceList { get; }

		void Disconnect();
	}

	public static class MDNSServiceFactory
	{
		/// <summary>
		/// Returns a resolver that is already browsing the given types; its caller disconnects it.
		/// </summary>
		public static IMDNSService CreateService(List<string> serviceTypes)
		{
			var resolver = new BonjourResolver(serviceTypes);
			resolver.Connect();
			return resolver;
		}
	}

	/// <summary>
	/// Browses service types such as "_ssh._tcp" in the local domain from Connect to Disconnect, over IPv4.
	/// Each Connect starts from an empty list; the list stays readable after Disconnect.
	/// </summary>
	public class BonjourResolver : IMDNSService
	{
		private readonly List<string> serviceTypes;
		// Instances by full name and the addresses of each host; DNS names ignore case.
		private readonly Dictionary<string, MDNSServiceItem> services = new Dictionary<string, MDNSServiceItem>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, List<IPAddress>> hostAddresses = new Dictionary<string, List<IPAddress>>(StringComparer.OrdinalIgnoreCase);
		private MulticastService mdns;

		public BonjourResolver(List<string> serviceTypes)
		{
			this.serviceTypes = serviceTypes.Select(type => type + ".local").ToList();
		}

		public Dictionary<string, MDNSServiceItem> ServiceList
		{
			get { return GetServiceList(); }
		}

		public void Connect()
		{
			Disconnect();
			lock (services)
			{
				services.Clear();
				hostAddresses.Clear();
			}
			var service = new MulticastService { UseIpv6 = false };
			service.AnswerReceived += (sender, e) => Receive(e.Message, service);
			// Raised for the interfaces found at Start and for each one that comes up later.
			service.NetworkInterfaceDiscovered += (sender, e) =>
			{
				foreach (string type in serviceTypes)
				{
					service.SendQuery(type, DnsClass.IN, DnsType.PTR);
				}
			};
			mdns = service;
			service.Start();
		}

		public void Disconnect()
		{
			MulticastService service = mdns;
			mdns = null;
			if (service != null)
			{
				service.Dispose();
			}
		}

		public Dictionary<string, MDNSServiceItem> GetServiceList()
		{
			lock (services)
			{
				return new Dictionary<string, MDNSServiceItem>(services);
			}
		}

		/// <summary>
		/// Takes in one answer message. A new instance that came without its SRV record, and a host that
		/// has no address yet, are asked for through the querier where there is one.
		/// </summary>
		internal void Receive(Message message, MulticastService querier)
		{
			var records = message.Answers.Concat(message.AdditionalRecords).ToList();
			var query = new Message();
			var added = new Dictionary<MDNSServiceItem, DomainName>();
			MDNSServiceItem item;
			lock (services)
			{
				foreach (PTRRecord ptr in records.OfType<PTRRecord>().Where(ptr => serviceTypes.Contains(Text(ptr.Name), StringComparer.OrdinalIgnoreCase)))
				{
					string fullName = Text(ptr.DomainName);
					if (ptr.TTL == TimeSpan.Zero)
					{
						// A goodbye: the instance has left.
						services.Remove(fullName);
					}
					else if (!services.ContainsKey(fullName))
					{
						item = new MDNSServiceItem(fullName);
						services.Add(fullName, item);
						added.Add(item, ptr.DomainName);
					}
				}
				foreach (ARecord a in records.OfType<ARecord>())
				{
					List<IPAddress> known;
					if (!hostAddresses.TryGetValue(Text(a.Name), out known))
					{
						known = new List<IPAddress>();
						hostAddresses.Add(Text(a.Name), known);
					}
					if (!known.Contains(a.Address))
					{
						known.Add(a.Address);
					}
				}
				foreach (SRVRecord srv in records.OfType<SRVRecord>())
				{
					if (services.TryGetValue(Text(srv.Name), out item))
					{
						item.HostName = Text(srv.Target);
						item.Port = srv.Port;
						if (!hostAddresses.ContainsKey(item.HostName))
						{
							query.Questions.Add(new Question { Name = srv.Target, Type = DnsType.A });
						}
					}
				}
				foreach (TXTRecord txt in records.OfType<TXTRecord>())
				{
					if (services.TryGetValue(Text(txt.Name), out item))
					{
						item.TxtArray = txt.Strings.ToList();
						item.TxtDictionary = new Dictionary<string, string>();
						foreach (string entry in txt.Strings)
						{
							int equals = entry.IndexOf('=');
							string key = equals < 0 ? entry : entry.Substring(0, equals);
							if (!item.TxtDictionary.ContainsKey(key))
							{
								item.TxtDictionary.Add(key, equals < 0 ? "" : entry.Substring(equals + 1));
							}
						}
					}
				}
				foreach (MDNSServiceItem instance in services.Values)
				{
					List<IPAddress> known;
					if (hostAddresses.TryGetValue(instance.HostName, out known))
					{
						instance.Addresses = known.Select(address => new MDNSServiceItemLocation(address)).ToList();
					}
				}
				foreach (var instance in added.Where(instance => instance.Key.HostName.Length == 0))
				{
					query.Questions.Add(new Question { Name = instance.Value, Type = DnsType.ANY });
				}
			}
			if (querier != null && query.Questions.Count > 0)
			{
				querier.SendQuery(query);
			}
		}

		/// <summary>
		/// The name as its labels read, without the escapes of DNS text form ("Room 1._ssh._tcp.local").
		/// </summary>
		private static string Text(DomainName name)
		{
			return string.Join(".", name.Labels);
		}
	}
}
