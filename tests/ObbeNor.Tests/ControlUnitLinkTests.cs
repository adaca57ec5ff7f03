using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ControlUnit;
using ObbeNor;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The parameter link against the stand-in control unit on 127.0.0.1, on a free port that the
	/// VsComLibPort:ServerPort setting hands to the network client.
	/// </summary>
	public class ControlUnitLinkTests
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		internal static ControlUnitServer StartUnit()
		{
			var unit = new ControlUnitServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControlUnitParameters.txt"));
			unit.Start(0);
			ConfigurationManager.AppSettings["VsComLibPort:ServerPort"] = unit.Port.ToString();
			return unit;
		}

		internal static VSCom Connect()
		{
			var vscom = new VSCom();
			var connected = new ManualResetEventSlim();
			vscom.ParameterManager.StatusChanged += (sender, status) => connected.Set();
			vscom.StartConnect("127.0.0.1");
			Assert.True(connected.Wait(Timeout), "no status change");
			return vscom;
		}

		/// <summary>
		/// Registers the parameters and waits, as SimPadViewModel.Start does, until each has arrived.
		/// </summary>
		internal static void RegisterAndWait(VSParameterManager manager, params VSParameterEnum[] parameters)
		{
			var pending = new HashSet<VSParameterEnum>(parameters);
			var received = new ManualResetEventSlim();
			Action<object, VSParameterEnum, object> handler = (sender, parameter, value) =>
			{
				lock (pending)
				{
					if (pending.Remove(parameter) && pending.Count == 0)
						received.Set();
				}
			};
			manager.ParameterChanged += handler;
			manager.Register(parameters);
			Assert.True(received.Wait(Timeout), "not received: " + string.Join(", ", pending));
			manager.ParameterChanged -= handler;
		}

		private static T Take<T>(BlockingCollection<T> reports)
		{
			Assert.True(reports.TryTake(out T report, Timeout), "nothing reported");
			return report;
		}

		[Fact]
		public void StartConnectTurnsTheManagerConnected()
		{
			using (StartUnit())
			{
				Assert.Equal(VSConnectionStatus.Connected, Connect().ParameterManager.Status);
			}
		}

		[Fact]
		public void RegisteringBringsTheVersionAndThenTheAboutValues()
		{
			using (var unit = StartUnit())
			{
				VSParameterManager manager = Connect().ParameterManager;

				RegisterAndWait(manager, VSParameterEnum.BUSystemVersion);
				Assert.Equal("9.4.0.116", manager[VSParameterEnum.BUSystemVersion]);

				// A part of the About lists of SimPadAboutViewModel, which joins the build later.
				var about = new[] { VSParameterEnum.LinkBoxName, VSParameterEnum.BUSerial, VSParameterEnum.ManikinUpdateInfos, VSParameterEnum.CurrentManikinType, VSParameterEnum.PatientGenderOverride };
				RegisterAndWait(manager, about);
				foreach (VSParameterEnum parameter in about)
					Assert.Equal(unit.GetValue(parameter.ToString()), manager[parameter]);
			}
		}

		[Fact]
		public void SetOnServerAndEmitEventToServerReachTheUnit()
		{
			using (var unit = StartUnit())
			{
				VSParameterManager manager = Connect().ParameterManager;

				manager.SetOnServer(VSParameterEnum.BUConnectToSsid, "Ward 3, bed=2");
				manager.SetOnServer(VSParameterEnum.BUConnectToAdhoc, true);
				manager.EmitEventToServer(VSParameterEnum.BUEventConnectToWiFi);

				Assert.True(SpinWait.SpinUntil(() => Array.IndexOf(unit.Events, "BUEventConnectToWiFi") >= 0, Timeout));
				Assert.Equal("Ward 3, bed=2", unit.GetValue("BUConnectToSsid"));
				Assert.Equal("True", unit.GetValue("BUConnectToAdhoc"));
			}
		}

		[Fact]
		public void AChangeOnTheUnitRaisesParameterChanged()
		{
			using (var unit = StartUnit())
			{
				VSParameterManager manager = Connect().ParameterManager;
				RegisterAndWait(manager, VSParameterEnum.LinkBoxName);
				var changes = new BlockingCollection<object>();
				manager.ParameterChanged += (sender, parameter, value) => changes.Add(value);

				unit.SetValue("LinkBoxName", "Renamed on the unit");

				Assert.Equal("Renamed on the unit", Take(changes));
				Assert.Equal("Renamed on the unit", manager[VSParameterEnum.LinkBoxName]);
			}
		}

		[Fact]
		public void DisconnectGivesAFreshManager()
		{
			using (StartUnit())
			{
				VSCom vscom = Connect();
				VSParameterManager before = vscom.ParameterManager;
				bool disconnected = false;
				vscom.ConnectionDisconnected += (sender, e) => disconnected = true;

				vscom.Disconnect();

				Assert.True(disconnected);
				Assert.Equal(VSConnectionStatus.Disconnected, before.Status);
				Assert.NotSame(before, vscom.ParameterManager);
				Assert.Equal(VSConnectionStatus.Unknown, vscom.ParameterManager.Status);
			}
		}

		[Fact]
		public void ShockLinkUpgraderReportsVersionUpdateAndProgressAndStartsTheUpgrade()
		{
			using (var unit = StartUnit())
			{
				var upgrader = new ShockLinkUpgrader(Connect());
				var versions = new BlockingCollection<string>();
				var updates = new BlockingCollection<string>();
				var progress = new BlockingCollection<int>();
				upgrader.SubscribeVersionChanged(versions.Add);
				upgrader.SubscribeUpdateVersionChanged(updates.Add);
				upgrader.SubscribeProgressChanged(progress.Add);

				upgrader.Start();

				Assert.Equal("1.2.0", Take(versions));
				// The unit sends the watched values in order, so the skip marker has been handled by now.
				Assert.Equal(0, Take(progress));
				Assert.Empty(updates);

				unit.SetValue("ShockLinkFirmwareUpdateVersion", "1.3.0");
				Assert.Equal("1.3.0", Take(updates));

				upgrader.StartUpgrade();
				Assert.True(SpinWait.SpinUntil(() => Array.IndexOf(unit.Events, "ShockLinkEnterBoot") >= 0, Timeout));
				Assert.Equal("254", unit.GetValue("ManikinState"));

				unit.SetValue("ManikinUpdateProgress", "42");
				Assert.Equal(42, Take(progress));
			}
		}

		[Fact]
		public void ARefusedConnectionLeavesTheStatusNotConnected()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ConfigurationManager.AppSettings["VsComLibPort:ServerPort"] = closedPort.ToString();
			var vscom = new VSCom();

			vscom.StartConnect("127.0.0.1");

			Assert.NotEqual(VSConnectionStatus.Connected, vscom.ParameterManager.Status);
		}
	}
}
