/*
 * Looks for simulators from one local IPv4 address by broadcasting a UDP query every 500 ms from
 * its own local port. When asked to, it also runs a listener thread on the response port. The
 * listener keeps a name-to-address map built from the reply texts and raises
 * PropertyChanged("ManikinListUpdated") on its own thread each time the map changes. GetList
 * returns a sorted copy taken under the same lock. EndListener stops both loops and closes the
 * listening socket so a blocked Receive returns.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using Lleap.Simulator.Update.Common;
using System.Text;

namespace ObbeNor
{
  class GetManikinIPs : INotifyPropertyChanged
  {
    Dictionary<string, IPAddress> ComputerList;
    /// <summary>
    /// Volatile so both worker threads see the stop request set by EndListener.
    /// </summary>
    private volatile bool _ShouldStop = false;
    private Thread m_BroadCastListenerThread;
    private Thread m_BroadcastThread;
    private object listLock;
    private UdpClient udpClient;
    private IPAddress addressToSearch;
    private bool hasListener;

    public GetManikinIPs(IPAddress addressToSearch, bool hasListener)
    {
      this.hasListener = hasListener;
      Log.Info("GetManikinIps: {0}", addressToSearch);
      this.addressToSearch = addressToSearch;
      Initialize();
    }

    void Initialize()
    {
      ComputerList = new Dictionary<string, IPAddress>();
      listLock = new object();
      // Only the instance created with hasListener binds the response port; a second UdpClient on
      // the same port would throw.
      if (this.hasListener)
      {
        m_BroadCastListenerThread = new Thread(BroadCastResponseListener);
        m_BroadCastListenerThread.Start();
      }
      m_BroadcastThread = new Thread(BroadCastSender);
      m_BroadcastThread.Start();
    }

    #region INotifyPropertyChanged members
    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(String info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }
    #endregion

    /// <summary>
    /// Static counter that gives each sender its own local port, starting at 16000.
    /// </summary>
    private static int port = 16000;

    private void BroadCastSender()
    {
      BroadCaster broadCaster = null;
      // Interlocked.Increment returns the new value, so subtracting one gives the old value: the
      // first sender gets 16000, the next 16001.
      int localPort = Interlocked.Increment(ref port) - 1;
      try
      {
        broadCaster = new BroadCaster(addressToSearch, localPort);
        // A failure such as binding an already used port ends this sender after logging, and
        // finally still closes the socket.
        while (!_ShouldStop)
        {
          Log.Info("Asking whether {0} has an UpdateService", addressToSearch);
          broadCaster.Send(Encoding.ASCII.GetBytes("ANY_SAPS_UPDATESERVICE?"));
          // Wait 0.5 seconds before sending out next broadcast
          Thread.Sleep(500);
        }
      }
      catch (Exception x)
      {
        Log.Info(x, string.Format("BroadCastSender failed to broadcast to {0}:{1}", addressToSearch, localPort));
      }
      finally
      {
        if (broadCaster != null)
          broadCaster.Close();
      }
    }

    private void BroadCastResponseListener()
    {
      try
      {
        udpClient = new UdpClient(Tools.GetAppSettingOrDefault("BroadCastResponsePort", 6798));
        String response = null;

        while (!_ShouldStop)
        {
          // Receive fills this in with the replying host's address.
          IPEndPoint senderIpep = new IPEndPoint(IPAddress.Any, 0);
          try
          {
            byte[] data = udpClient.Receive(ref senderIpep);
            response = Encoding.ASCII.GetString(data);
            Log.Info("Got response from '{0}'", response);
            lock (listLock)
            {
              // The whole reply is the key: "Name" adds Name with the sender's address, and
              // "Name:REMOVE" deletes Name. A repeated name keeps its first address.
              if (!response.Contains(":REMOVE"))
              {
                if (!ComputerList.ContainsKey(response))
                {
                  // Add "name", ip if message doesn't contain ":REMOVE"
                  ComputerList.Add(response, senderIpep.Address);
                  // Handlers run on the listener thread while listLock is held; the lock is
                  // re-entrant, so a handler may read GetList.
                  NotifyPropertyChanged("ManikinListUpdated");
                }
              }
              else // Message contains ":REMOVE"
              {
                int index = response.IndexOf(":REMOVE", 0);
                if (ComputerList.ContainsKey(response.Substring(0, index)))
                {
                  ComputerList.Remove(response.Substring(0, index));
                  NotifyPropertyChanged("ManikinListUpdated");
                }
              }
            }
          }
          catch (Exception x)
          {
            // Closing the socket in EndListener makes Receive throw; the stop flag keeps that case
            // out of the log.
            if (!_ShouldStop)
              Log.Info(x, "BroadCastResponseListener failed");
          }
          // Only do a listen attempt every 50 ms
          Thread.Sleep(50);
        }
        udpClient.Close();
      }
      catch (Exception exception)
      {
        Log.Error(exception, "Error while listening for responses");
      }
    }

    public SortedList<String, IPAddress> GetList
    {
      get
      {
        SortedList<String, IPAddress> sendList;
        lock (listLock)
        {
          sendList = new SortedList<String, IPAddress>(ComputerList);
        }
        return sendList;
      }
    }

    public void EndListener()
    {
      _ShouldStop = true;
      // Gives both loops 100 ms to see the flag before the socket is closed.
      Thread.Sleep(100);
      if (udpClient != null)
      {
        udpClient.Close();
      }
    }
  }
}
