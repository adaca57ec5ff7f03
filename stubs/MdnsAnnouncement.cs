// Part of the stand-in devices (stubs/Simulator3G, stubs/ControlUnit): announces a stand-in over mDNS,
// through Makaretu.Dns.Multicast, as the real device announces itself, so that the program's discovery
// finds it. It answers queries from its creation until it is disposed, which says goodbye.
using System;
using System.Linq;
using System.Net;
using Makaretu.Dns;

namespace StandIns
{
	internal sealed class MdnsAnnouncement : IDisposable
	{
		private readonly ServiceDiscovery discovery = new ServiceDiscovery();
		private readonly ServiceProfile profile;

		/// <summary>
		/// Announces the instance of a service type such as "_simlink._tcp" on host.local, which has the
		/// address, with the TXT strings given ("key=value").
		/// </summary>
		public MdnsAnnouncement(string instance, string serviceType, string host, IPAddress address, int port, params string[] txt)
		{
			profile = new ServiceProfile { InstanceName = instance, ServiceName = serviceType, HostName = host + ".local" };
			profile.Resources.Add(new SRVRecord { Name = profile.FullyQualifiedName, Port = (ushort)port, Target = profile.HostName });
			profile.Resources.Add(new TXTRecord { Name = profile.FullyQualifiedName, Strings = txt.ToList() });
			profile.Resources.Add(AddressRecord.Create(profile.HostName, address));
			discovery.Advertise(profile);
		}

		public void Dispose()
		{
			discovery.Unadvertise(profile);
			discovery.Dispose();
		}
	}
}
