/*
 * Wraps a VsComLibPort NetworkClient and the VSParameterManager fed by it, connecting to a
 * device's bridge on one fixed port. StartConnect attaches the client events and connects; bridge
 * readiness and parameter changes are passed on to the manager. Disconnect closes the link,
 * notifies listeners, then Reset swaps in a fresh client, controller list and manager, so a
 * ParameterManager reference taken earlier no longer follows the connection.
 */
using System;
using System.Linq;
using VsComLibPort;
using System.Net;

namespace ObbeNor
{
	class VSCom
	{
		public delegate void ConnectionEstablishedHandler(object sender, EventArgs e);
		public delegate void ConnectionDisconnectedHandler(object sender, EventArgs e);

		public event ConnectionEstablishedHandler ConnectionEstablished;
		public event ConnectionDisconnectedHandler ConnectionDisconnected;

		private string ip;
		private VSParameterManager sink;
		private NetworkClient vsNetworkClient;
		private ParameterControllerList parameterControllerList;

		/// <summary>
		/// Used both for the local side given to Initialize and for the remote connection.
		/// </summary>
		const int BridgeListenPort = 7558;

		public VSParameterManager ParameterManager
		{
			get { return sink; }
		}

		public VSCom()
		{
			Log.Info("VSCom.ctor()");
			parameterControllerList = new ParameterControllerList();
			vsNetworkClient = new NetworkClient();
			sink = new VSParameterManager(vsNetworkClient, parameterControllerList);
		}

		/// <summary>
		/// Handlers go on the client current at the call; calling it twice without Reset subscribes
		/// them twice. The connect result is only logged, so callers must watch
		/// ParameterManager.Status or the events.
		/// </summary>
		public void StartConnect(string ip)
		{
			Log.Info("VSCom.StartConnect({0})", ip);

			this.ip = ip;
			vsNetworkClient.ConnectedToServer += vsNetworkClient_ConnectedToServer;
			vsNetworkClient.BridgeVS2ParameterChanged += vsNetworkClient_BridgeVS2ParameterChanged;
			vsNetworkClient.BridgeReady += vsNetworkClient_BridgeReady;
			vsNetworkClient.CommErrorException += vsNetworkClient_CommErrorException;
			vsNetworkClient.Initialize(Dns.GetHostEntry("localhost").HostName, BridgeListenPort, NetworkClientTypes.NetworkClientTypeCAL,
				parameterControllerList, (e, s) => Log.Info("VSComLibPort: " + e.ToString() + " " + s));
			if (vsNetworkClient.ConnectToServer(ip, BridgeListenPort))
			{
				Log.Info("VSCom.StartConnect() Success", ip);
			}
			else
			{
				Log.Info("VSCom.StartConnect() Fail", ip);
			}
		}

		public void Disconnect()
		{
			Log.Info("VSCom.Disconnect()");
			try
			{
				if (vsNetworkClient != null)
				{
					vsNetworkClient.CloseConnection(); // Catch the exception thrown when the connection is lost for SimPads
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to disconnect vscom, due to being a SimPad?");
			}
			// Cleared so Reset below finds no client to dispose, whether CloseConnection ran or
			// threw.
			vsNetworkClient = null;
			if (sink != null)
			{
				sink.disconnectedOut();
			}
			if (ConnectionDisconnected != null)
			{
				// Listeners receive null, not EventArgs.Empty, as the argument.
				ConnectionDisconnected(this, null);
			}

			Reset();
		}

		/// <summary>
		/// Disposes the client and detaches the manager's events, then builds new instances;
		/// handlers attached to the old manager stop receiving anything.
		/// </summary>
		public void Reset()
		{
			if (vsNetworkClient != null)
			{
				vsNetworkClient.Dispose();
			}

			if (sink != null)
			{
				sink.DisconnectEvents();
			}
			vsNetworkClient = new NetworkClient();
			parameterControllerList = new ParameterControllerList();
			sink = new VSParameterManager(vsNetworkClient, parameterControllerList);
		}

		void vsNetworkClient_BridgeReady(object sender, EventArgs e)
		{
			// The manager is told first, so ConnectionEstablished listeners see it already
			// updated.
			sink.connectionEstablishedOut();
			if (ConnectionEstablished != null)
			{
				ConnectionEstablished(this, null);
			}
		}

		void vsNetworkClient_ConnectedToServer(object sender, EventArgs e)
		{
		}

		private void vsNetworkClient_BridgeVS2ParameterChanged(object sender, NewBridgeParameterEventArgs e)
		{
			sink.parameterChangedOutStr(e.name, e.value);
		}

		void vsNetworkClient_CommErrorException(object sender, CommErrorParameterEventArgs e)
		{
			Log.Info("VSCom Exception from interface. " + e.header + ". Msg: " + e.message);
		}
	}
}
