// Stand-in for the control unit (Link Box, CPU module) on the parameter link: it speaks the line
// protocol of stubs/Replacements/VsComLibPort over TCP on 127.0.0.1. It keeps a parameter table,
// answers Hello with BridgeReady, sends each client the values of its watch list and later every
// change of a watched value, stores written values and records events. Its owner (a test, or a
// person at the console of Program.cs) may change a value, as the real unit does on its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControlUnit
{
	public class ControlUnitServer : IDisposable
	{
		private readonly object sync = new object();
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		private readonly Dictionary<StreamWriter, string[]> watchLists = new Dictionary<StreamWriter, string[]>();
		private readonly List<string> events = new List<string>();
		private TcpListener listener;

		/// <summary>
		/// Loads the parameter table from a file of name=value lines.
		/// </summary>
		public ControlUnitServer(string parameterFile)
		{
			foreach (string line in File.ReadLines(parameterFile))
			{
				SetValue(line);
			}
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public string[] Events
		{
			get { lock (sync) { return events.ToArray(); } }
		}

		public string GetValue(string name)
		{
			lock (sync)
			{
				return parameters.TryGetValue(name, out string value) ? value : null;
			}
		}

		/// <summary>
		/// Takes a name=value line; other lines, and lines starting with #, change nothing.
		/// </summary>
		public void SetValue(string line)
		{
			int equals = line.IndexOf('=');
			if (equals > 0 && !line.StartsWith("#"))
			{
				SetValue(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
			}
		}

		/// <summary>
		/// Stores the value and sends it to every client that watches it.
		/// </summary>
		public void SetValue(string name, string value)
		{
			lock (sync)
			{
				parameters[name] = value;
				foreach (var watch in watchLists.Where(w => w.Value.Contains(name)).ToList())
				{
					Write(watch.Key, "BridgeVS2ParameterChanged", name, value);
				}
			}
		}

		/// <summary>
		/// Listens on 127.0.0.1; port 0 takes a free one (see Port).
		/// </summary>
		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "Control unit listener" }.Start();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true, Name = "Control unit client" }.Start();
				}
			}
			catch (SocketException)
			{
				// The listener was stopped.
			}
		}

		private void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
			lock (sync)
			{
				watchLists[writer] = new string[0];
			}
			try
			{
				var reader = new StreamReader(stream, Encoding.UTF8);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					Console.WriteLine("< " + line);
					Handle(writer, line.Split('\t'));
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				// The connection was closed.
			}
			lock (sync)
			{
				watchLists.Remove(writer);
			}
			client.Close();
		}

		private void Handle(StreamWriter writer, string[] fields)
		{
			lock (sync)
			{
				switch (fields[0])
				{
					case "Hello":
						Write(writer, "BridgeReady");
						break;
					case "BridgeVS2ParameterWatches":
						string[] names = fields[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						watchLists[writer] = names;
						foreach (string name in names.Where(parameters.ContainsKey))
						{
							Write(writer, "BridgeVS2ParameterChanged", name, parameters[name]);
						}
						break;
					case "BridgeVS2ParameterToManikin":
						SetValue(fields[1], fields[2]);
						break;
					case "BridgeVS2EventToManikin":
						events.Add(fields[1]);
						break;
				}
			}
		}

		private static void Write(StreamWriter writer, params string[] fields)
		{
			try
			{
				writer.WriteLine(string.Join("\t", fields));
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				// The client has gone; its reader removes it.
			}
		}

		/// <summary>
		/// Stops listening and closes every client connection.
		/// </summary>
		public void Dispose()
		{
			listener.Stop();
			lock (sync)
			{
				foreach (StreamWriter writer in watchLists.Keys)
				{
					writer.Dispose();
				}
			}
		}
	}
}
