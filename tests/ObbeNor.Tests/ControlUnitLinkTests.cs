/*
 * Tests the parameter link from VSCom to a ControlUnitServer on 127.0.0.1. StartUnit starts the
 * unit on port 0 and writes the port it reports into the VsComLibPort:ServerPort setting, which
 * NetworkClient.ConnectToServer uses in place of the port it is given. StartUnit must therefore
 * run before Connect. Connect returns a VSCom once its parameter manager has reported a status,
 * and RegisterAndWait blocks until every named parameter has sent a value.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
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
		/// <summary>
		/// Bounds every wait in these tests, so a lost message fails the test after 10 seconds
		/// instead of hanging it.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		internal static ControlUnitServer StartUnit()
		{
			// The unit is given ControlUnitParameters.txt from the test output folder.
			var unit = new ControlUnitServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControlUnitParameters.txt"));
			unit.Start(0);
			ConfigurationManager.AppSettings["VsComLibPort:ServerPort"] = unit.Port.ToString();
			return unit;
		}

		internal static VSCom Connect()
		{
			var vscom = new VSCom();
			var connected = new ManualResetEventSlim();
			// Any status change sets the event, so Connect waits for the manager's first status,
			// whatever it is.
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
			// Duplicates in parameters collapse in the set, so each parameter is awaited once;
			// with no parameters the event is never set and the wait fails after Timeout.
			var pending = new HashSet<VSParameterEnum>(parameters);
			var received = new ManualResetEventSlim();
			Action<object, VSParameterEnum, object> handler = (sender, parameter, value) =>
			{
				// The lock guards the set, since values may be raised on a thread other than the
				// test's.
				lock (pending)
				{
					if (pending.Remove(parameter) && pending.Count == 0)
						received.Set();
				}
			};
			// Subscribing before Register keeps a value that arrives at once from being missed.
			manager.ParameterChanged += handler;
			manager.Register(parameters);
			Assert.True(received.Wait(Timeout), "not received: " + string.Join(", ", pending));
			manager.ParameterChanged -= handler;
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

				// No wait follows, so ConnectionDisconnected must be raised before Disconnect
				// returns.
				vscom.Disconnect();

				Assert.True(disconnected);
				Assert.Equal(VSConnectionStatus.Disconnected, before.Status);
				Assert.NotSame(before, vscom.ParameterManager);
				// The old manager ends at Disconnected, while its replacement starts at Unknown.
				Assert.Equal(VSConnectionStatus.Unknown, vscom.ParameterManager.Status);
			}
		}
	}
}
