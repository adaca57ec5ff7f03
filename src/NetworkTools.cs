using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ObbeNor
{
    public static class NetworkTools
    {
        public static bool IsIPv4LinkLocal(IPAddress address)
        {
            // IPv6 addresses, including IPv6 link-local ones, always give false here.
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            byte[] ab = address.GetAddressBytes();
            return (ab[0] == 169 && ab[1] == 254);
        }

        public static bool IsPortOpen(IPAddress address, int port, int timeout)
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // Non-blocking mode makes Connect return or throw at once, so the wait is bounded
                // by the Poll below rather than the system connect timeout.
                sock.Blocking = false;
                sock.Connect(address, port);
                sock.Close();
                return true;
            }
            catch (SocketException e)
            {
                // "Would block" means the connect is under way; any other socket error means the port
                // is closed.
                if (e.ErrorCode != (int)SocketError.WouldBlock)
                {
                    sock.Close();
                    return false;
                }
            }

            // Poll takes microseconds, so a timeout of 250 ms becomes 250000; the socket turns
            // writable once the connection is established.
            if (!sock.Poll(timeout * 1000, SelectMode.SelectWrite))
            {
                sock.Close();
                return false;
            }

            sock.Close();
            return true;
        }

        public static bool HasLinkLocalAdapters()
        {
            List<NetworkInterface> linkLocalAdapters = new List<NetworkInterface>();

           
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are not up are skipped even if they hold a link-local address.
                if (netInterface.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties properties = netInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation addressInfo in properties.UnicastAddresses)
                    {
                        if (IsIPv4LinkLocal(addressInfo.Address))
                        {
                            linkLocalAdapters.Add(netInterface);
                            // Stopping at the first match adds each adapter at most once.
                            break;
                        }
                    }
                }
            }


            return linkLocalAdapters.Count() > 0;
        }
    }
}
