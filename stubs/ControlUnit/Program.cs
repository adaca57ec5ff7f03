// Stand-in control unit program (see ControlUnitServer.cs): ControlUnit.exe [port] [parameter file].
// Defaults: port 7558 and ControlUnitParameters.txt beside the program. It announces the unit over mDNS
// (_simlink._tcp on the host BUHostName, TXT ver and pf from its parameter table) until it stops.
using System;
using System.IO;
using System.Net;

namespace ControlUnit
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 7558;
			string parameterFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControlUnitParameters.txt");
			using (var unit = new ControlUnitServer(parameterFile))
			{
				unit.Start(port);
				using (new StandIns.MdnsAnnouncement(unit.GetValue("LinkBoxName"), "_simlink._tcp", unit.GetValue("BUHostName"), IPAddress.Loopback, unit.Port,
					"ver=" + unit.GetValue("BUSystemVersion"), "pf=" + unit.GetValue("PlatformUsed")))
				{
					Console.WriteLine("Control unit on 127.0.0.1:{0}. Type name=value to change a parameter, an empty line to stop.", unit.Port);
					string line;
					while (!string.IsNullOrEmpty(line = Console.ReadLine()))
					{
						unit.SetValue(line);
					}
				}
			}
		}
	}
}
