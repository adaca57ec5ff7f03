// Replacement for the control unit's parameter-link library (VsComLibPort): a TCP client that speaks a
// small line protocol of its own with the control unit (stubs/ControlUnit is a stand-in unit).
// Each message is one UTF-8 line of tab-separated fields; a value holds no tab or line break.
//   to the unit:   Hello <host> <client type>              once, after connecting
//                  <parameter reference> <value>           a parameter reference's setValue
//                  <parameter reference> <name> <value>    each value of a committed composite
//   from the unit: BridgeReady                             the unit answers Hello
//                  BridgeVS2ParameterChanged <name> <value> a watched parameter's value, and each change
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VsComLibPort
{
	public enum NetworkClientTypes
	{
		NetworkClientTypeCAL,
	}

	public class NewBridgeParameterEventArgs : EventArgs
	{
		public string name;
		public string value;
	}

	public class CommErrorParameterEventArgs : EventArgs
	{
		public string header;
		public string message;
	}

	public class NetworkClient : IDisposable
	{
		public event EventHandler ConnectedToServer;
		public event EventHandler BridgeReady;
		public event EventHandler<NewBridgeParameterEventArgs> BridgeVS2ParameterChanged;
		public event EventHandler<CommErrorParameterEventArgs> CommErrorException;

		private string hostName;
		private NetworkClientTypes clientType;
		private Action<TraceLevel, string> log = (level, message) => { };
		private TcpClient tcpClient;
		private StreamWriter writer;
		private volatile bool closing;

		public void Initialize(string hostName, int port, NetworkClientTypes clientType, ParameterControllerList parameterControllerList, Action<TraceLevel, string> log)
		{
			this.hostName = hostName;
			this.clientType = clientType;
			this.log = log;
		}

		/// <summary>
		/// Connects, says Hello and starts reading the unit's messages. The app setting
		/// VsComLibPort:ServerPort, where given, replaces the port (tests point it at their stand-in unit).
		/// </summary>
		public bool ConnectToServer(string ip, int port)
		{
			port = int.Parse(ConfigurationManager.AppSettings["VsComLibPort:ServerPort"] ?? port.ToString());
			try
			{
				tcpClient = new TcpClient();
				tcpClient.Connect(ip, port);
			}
			catch (SocketException e)
			{
				RaiseCommError("Connect to " + ip + ":" + port, e.Message);
				return false;
			}
			NetworkStream stream = tcpClient.GetStream();
			writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
			log(TraceLevel.Info, "Connected to " + ip + ":" + port);
			ConnectedToServer?.Invoke(this, EventArgs.Empty);
			Send("Hello", hostName, clientType.ToString());
			new Thread(() => Receive(new StreamReader(stream, Encoding.UTF8))) { IsBackground = true, Name = "VsComLibPort receiver" }.Start();
			return true;
		}

		/// <summary>
		/// A value or event sent while not connected is logged and dropped, as the program never
		/// guards its calls. The log names the reference and the value's name, never a composite's
		/// value, so no Wi-Fi password reaches it.
		/// </summary>
		internal void Send(params string[] fields)
		{
			if (writer == null || closing)
			{
				Lleap.Common.Logger.Log.Info("VsComLibPort: not connected to the control unit, dropped: " + string.Join(" ", fields, 0, Math.Min(fields.Length, 2)));
				return;
			}
			lock (writer)
			{
				writer.WriteLine(string.Join("\t", fields));
			}
		}

		private void Receive(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] fields = line.Split('\t');
					if (fields[0] == "BridgeReady")
					{
						BridgeReady?.Invoke(this, EventArgs.Empty);
					}
					else if (fields[0] == "BridgeVS2ParameterChanged" && fields.Length == 3)
					{
						BridgeVS2ParameterChanged?.Invoke(this, new NewBridgeParameterEventArgs { name = fields[1], value = fields[2] });
					}
				}
				if (!closing)
				{
					RaiseCommError("Receive", "The control unit closed the connection.");
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				if (!closing)
				{
					RaiseCommError("Receive", e.Message);
				}
			}
		}

		private void RaiseCommError(string header, string message)
		{
			CommErrorException?.Invoke(this, new CommErrorParameterEventArgs { header = header, message = message });
		}

		public void CloseConnection()
		{
			closing = true;
			tcpClient?.Close();
			log(TraceLevel.Info, "Connection closed");
		}

		public void Dispose()
		{
			CloseConnection();
		}
	}
}
