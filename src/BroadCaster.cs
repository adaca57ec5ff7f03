using System.Net;
using System.Net.Sockets;
using Lleap.Simulator.Update.Common;
using System.Linq.Expressions;
using System.Collections.Concurrent;

namespace ObbeNor
{
  class BroadCaster
  {
    UdpClient m_UdpClient;
    IPEndPoint m_IPEndPoint;

    private IPAddress m_LocalIP;
    private int m_LocalPort;

    public IPAddress LocalIP { get { return m_LocalIP; } }
    public int LocalPort { get { return m_LocalPort; } }

    // Sends broadcasts from the given local address and port to the broadcast port
    public BroadCaster(IPAddress localAddress, int port)
    {
      Log.Info("Broadcaster: {0}:{1}", localAddress, port);
      m_LocalIP = localAddress;
      m_LocalPort = port;

      IPEndPoint localIpep = new IPEndPoint(m_LocalIP, m_LocalPort);
      // create the UDP connection to the local port
      m_UdpClient = new UdpClient(localIpep);
      // Connect to brodcast on the right port
      m_IPEndPoint = new IPEndPoint(IPAddress.Broadcast, Tools.GetAppSettingOrDefault("BroadCastToPort", 6797));
      // Allow broadcast to be sent
      m_UdpClient.EnableBroadcast = true;
    }
    
    public void Send(byte[] broadcastMessage)
    {
      m_UdpClient.Send(broadcastMessage, broadcastMessage.Length, m_IPEndPoint);
    }

    public void Close()
    {
      m_UdpClient.Close();
    }
  }
}
