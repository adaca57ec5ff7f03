// Stand-in 3G simulator program (see Simulator.cs): Simulator3G.exe [address] [HTTP port] [remoting port].
// Defaults: 127.0.0.1 and the program's default ports (LLEAPSUSPort 443, UpdateServicePort 9897); a port of
// 0 leaves that transport out, as on an older simulator without the HTTP API. It announces its update
// service over mDNS (_lleapsimupdate._tcp, on its HTTP port) until it stops.
using System;
using System.Net;

namespace Simulator3G
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
			int httpPort = args.Length > 1 ? int.Parse(args[1]) : 443;
			int remotingPort = args.Length > 2 ? int.Parse(args[2]) : 9897;
			var simulator = new Simulator { Log = Console.WriteLine };
			using (new SimulatorHost(simulator, address, httpPort, remotingPort))
			using (new StandIns.MdnsAnnouncement(simulator.ComputerName, "_lleapsimupdate._tcp", simulator.ComputerName, address, httpPort))
			{
				Console.WriteLine("3G simulator {0} on {1}: HTTP port {2}, remoting port {3}. Press Enter to stop.", simulator.ComputerName, address, httpPort, remotingPort);
				Console.ReadLine();
			}
		}
	}
}
