/*
 * Discovers simulators by two routes at once: an mDNS browse for the update service, and UDP
 * broadcasts from every local IPv4 address. After a configurable wait it stops both. It merges the
 * results into one name-keyed sorted list, in which an mDNS entry replaces a broadcast entry of
 * the same name, and turns each result into a ManikinInfo for the discovery step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MDNSServices;
using System.Net;
using Lleap.Simulator.Update.Common;
using System.Net.NetworkInformation;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using Microsoft.VisualBasic;

namespace ObbeNor
{
  internal static class SimMan3G
  {
    static bool FindManikins(out SortedList<string, Tuple<IPAddress, MDNSServiceItem>> allManikins)
    {
      // Filled from the listener thread's change events, so every access locks on this list.
      var updateServiceManikins = new SortedList<string, IPAddress>();

      BonjourResolver bonjourResolver = new BonjourResolver(new List<string> { "_lleapsimupdate._tcp" });
      bonjourResolver.Connect();

      List<IPAddress> ipAddresses = new List<IPAddress>();
      Log.Info("Iterating through network interfaces");
      foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
      {
        var ipProps = netInterface.GetIPProperties();
        Log.Info("Interface name: {0}", netInterface.Name);
        Log.Info("Interface description: {0}", netInterface.Description);
        Log.Info("Interface type: {0}", netInterface.NetworkInterfaceType);

        foreach (var unicastAddress in ipProps.UnicastAddresses)
        {
          // Broadcast discovery is IPv4 only, so IPv6 addresses are skipped.
          if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork)
          {
            Log.Info("Skipping because address family is not InterNetwork: {0}", unicastAddress.Address.AddressFamily);
            continue;
          }
          ipAddresses.Add(unicastAddress.Address);
          Log.Info("Unicast address: {0}", unicastAddress.Address);

        }
      }
      var getManikinIPsObjects = new List<GetManikinIPs>();
      // Every reply arrives through the single listening object, so only its PropertyChanged
      // handler ever sees updates. If the first constructor throws, the flag stays true and the
      // next object listens.
      bool hasListener = true;
      foreach (IPAddress ip in ipAddresses)
      {
        Log.Info("Looking for simulator at ip address: {0}", ip);
        // creating this object sends out broadcasts looking for Simulators at that address
        try
        {
          var getManikinIPsObject = new GetManikinIPs(ip, hasListener);
          hasListener = false; // Only the first object listens for responses
          getManikinIPsObject.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
          {
            Log.Info("Got response from simulator");
            if (e.PropertyName != "ManikinListUpdated") return;
            var getManikinIPs = sender as GetManikinIPs;
            if (getManikinIPs == null) return;
            lock (updateServiceManikins)
            {
              // Copies the listener's whole map on each update. Names already present keep their
              // first address, and removals made by the listener are not carried over.
              foreach (var item in getManikinIPs.GetList)
              {
                Log.Info("Found simulator: '{0}' {1}", item.Key, item.Value);
                if (!updateServiceManikins.ContainsKey(item.Key))
                {
                  Log.Info("Adding simulator to the list");
                  updateServiceManikins.Add(item.Key, item.Value);
                }
              }
            }     
          };
          getManikinIPsObjects.Add(getManikinIPsObject);
        }
        catch (Exception x)
        {
          Log.Info(x, "FindManikins failed");
        }
      }
      // delay a bit to allow the manikins to respond, default time delay of 3 seconds adjustable by the 
      //appSetting "ManikinResponseTimeout" in milliseconds
      Thread.Sleep(Tools.GetAppSettingOrDefault("ManikinResponseTimeout", 3000));

      foreach (GetManikinIPs item in getManikinIPsObjects)
      {
        try
        {
          item.EndListener();
        }
        catch (Exception x)
        {
          Log.Info(x, "FindManikins failed");
        }
      }

      bonjourResolver.Disconnect();
      lock (updateServiceManikins)
      {
        allManikins = new SortedList<string, Tuple<IPAddress, MDNSServiceItem>>();
        var map = new Dictionary<string, Tuple<IPAddress, MDNSServiceItem>>();
        foreach (var item in updateServiceManikins)
        {
          // Broadcast-only simulators carry a null mDNS item, which later decides how their
          // address text is built.
          map[item.Key] = new Tuple<IPAddress, MDNSServiceItem>(item.Value, null);
        }
        foreach (MDNSServiceItem item in bonjourResolver.GetServiceList().Values)
        {
          // Only services with at least one address are used, and the first address is taken; the
          // host name without domain is the key that can replace a broadcast entry.
          if (item.Addresses?.Count > 0)
          {
            map[item.HostNameWithoutDomain] = new Tuple<IPAddress, MDNSServiceItem>(item.Addresses[0].IPAddress, item);
          }
        }
        foreach (var item in map)
        {
          allManikins.Add(item.Key, item.Value);
        }
      }
      // allManikins is always assigned, and the method returns true only when it holds at least
      // one simulator.
      return allManikins.Count > 0;
    }

    public static void SimMan3GDetection(ref List<ManikinInfo> manikinInfoList, SetMessageDelegate SetMessage)
    {
      SortedList<string, Tuple<IPAddress, MDNSServiceItem>> manikins;
      if (FindManikins(out manikins))
      {
        foreach (var kvp in manikins)
        {
          SetMessage(MessageEnum.DetailOnly, Localization.Translate("Found {0} device: {1} {2}", Tools.GetDescription(ManikinFamilyType.SimMan3GFamily), kvp.Key, kvp.Value));
          manikinInfoList.Add(new ManikinInfo(kvp.Key,
                                              ManikinFamilyType.SimMan3GFamily,
                                              kvp.Value,
                                              kvp.Value.Item2 != null ? string.Join(",", kvp.Value.Item2.Addresses) + ":" + kvp.Value.Item2.Port : kvp.Value.Item1.ToString(),
                                              true));
        }
      }
    }
  }
}
