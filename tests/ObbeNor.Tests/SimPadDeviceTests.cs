/*
 * Checks how SimPadDevice reads its platform, versions, manikin, name, serial and addresses from
 * the MDNSServiceItem that a BonjourResolver builds from answer messages. Receive serializes each
 * answer to bytes and reads it back before the resolver sees it. Discover packs the PTR, SRV, TXT
 * and A records of one instance into a single answer and returns the one resolved item. Each test
 * then builds a SimPadDevice from that item, a family type and an SSH flag. Discover is internal,
 * so the step test classes reuse it to build their devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Makaretu.Dns;
using MDNSServices;
using ObbeNor;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// SimPadDevice on the MDNSServiceItems that the mDNS resolver builds from answer messages; the
	/// messages are handed to the resolver directly, so nothing goes on the network.
	/// </summary>
	public class SimPadDeviceTests
	{
		[Fact]
		public void SimPadPlusWithSshTakesItsTxtRecords()
		{
			var resolver = new BonjourResolver(new List<string> { "_workstation._tcp", "_ssh._tcp" });
			// The instance label keeps its bracketed suffix, and the Name assertion expects it
			// dropped: "Room 1 [ab]" gives "Room 1".
			DomainName instance = new DomainName(new[] { "Room 1 [ab]", "_ssh", "_tcp", "local" });
			// The browse answer names the instance; its SRV, TXT and A records come in a later answer.
			Receive(resolver, new PTRRecord { Name = "_ssh._tcp.local", DomainName = instance });
			// The A record's name equals the SRV target, which is how the address is tied to the
			// instance that the first answer announced.
			Receive(resolver,
				new SRVRecord { Name = instance, Target = "simpad-ab0001.local", Port = 22 },
				new TXTRecord { Name = instance, Strings = new List<string> { "ver=8.2.1", "pf=PT_SIMPAD_PLUS", "manikin=SIM_MOM", "serial=SP12345" } },
				new ARecord { Name = "simpad-ab0001.local", Address = IPAddress.Parse("192.0.2.10") });

			// Single throws unless both answers merged into exactly one service item.
			var device = new SimPadDevice(resolver.GetServiceList().Values.Single(), ManikinFamilyType.SimPad, true);

			Assert.Equal(SimPadPlatformType.PT_SIMPAD_PLUS, device.Platform);
			Assert.Equal(ManikinFamilyType.SimPad, device.Type);
			Assert.True(device.IsPlusPlatform);
			Assert.False(device.IsClassicDevice || device.IsSimpadClassic || device.IsLinkboxClassic);
			// The TXT "ver=8.2.1" becomes Version 8.2.1, and for this Plus unit the parameter
			// version is VERSION_AGE_GENDER; the other tests expect 5.2.0 on a classic Link Box to
			// give VERSION_LEGACY and 7.3.0 on a CPU module to give VERSION_NEW_WIFI.
			Assert.Equal(new Version(8, 2, 1), device.Version);
			Assert.Equal(SimPadVersionType.VERSION_AGE_GENDER, device.ParameterVersion);
			Assert.Equal(SimPadManikinType.SIM_MOM, device.ManikinType);
			Assert.Equal("Room 1", device.Name);
			Assert.Equal("SP12345", device.Serial);
			Assert.Equal(IPAddress.Parse("192.0.2.10"), device.DeviceAddress);
			// For this Plus unit the description is only the address, with no manikin text,
			// although a manikin is given.
			Assert.Equal("192.0.2.10", device.Description);
		}

		[Fact]
		public void ClassicLinkBoxIsDescribedByItsManikinAndAllAddresses()
		{
			// Here pf is a number rather than an enum name, and two addresses give two A records.
			MDNSServiceItem item = Discover("_simlink._tcp", "Lab 2", "linkbox-001234.local", new[] { "ver=5.2.0", "pf=3", "manikin=SIM_NEW_B" }, "192.0.2.20", "192.0.2.21");

			var device = new SimPadDevice(item, ManikinFamilyType.LinkBox, false);

			Assert.Equal(SimPadPlatformType.PT_LINKBOX, device.Platform);
			Assert.Equal(ManikinFamilyType.LinkBox, device.Type);
			Assert.True(device.IsClassicDevice && device.IsLinkboxClassic && !device.IsSimpadClassic);
			Assert.True(device.IsVSComAvailable);
			Assert.Equal(SimPadVersionType.VERSION_LEGACY, device.ParameterVersion);
			Assert.Equal("Lab 2", device.Name);
			// With no serial in the TXT record the serial is an empty string, not null.
			Assert.Equal("", device.Serial);
			// The classic description is the manikin's display name followed by each address in
			// record order, all joined by ", ".
			Assert.Equal("SimNewB Classic, 192.0.2.20, 192.0.2.21", device.Description);
		}

		[Fact]
		public void CpuModuleIsAPlusTwoPlatform()
		{
			MDNSServiceItem item = Discover("_simmonitor._tcp", "CPU 1", "cpu-module2-0042.local", new[] { "ver=7.3.0", "pf=9" }, "192.0.2.30");

			var device = new SimPadDevice(item, ManikinFamilyType.CPUModule, true);

			Assert.Equal(SimPadPlatformType.PT_CAN_CPU_MODULE2, device.Platform);
			Assert.True(device.IsPlusPlatform && device.IsPlus2Platform);
			Assert.False(device.IsClassicDevice);
			Assert.Equal(SimPadVersionType.VERSION_NEW_WIFI, device.ParameterVersion);
			Assert.Equal("CPU 1", device.Name);
			// With no manikin entry in the TXT record the description starts with "Unknown
			// manikin".
			Assert.Equal("Unknown manikin, 192.0.2.30", device.Description);
		}

		[Theory]
		[InlineData(true, SimPadPlatformType.PT_IMX8_MODULE_WITH_SSH)]
		[InlineData(false, SimPadPlatformType.PT_IMX8_MODULE)]
		public void Imx8HostWithoutFirmwareDataIsAModuleWithOrWithoutSsh(bool hasSSH, SimPadPlatformType platform)
		{
			// There is no TXT data, so the platform comes from the host and the hasSSH flag: true
			// gives PT_IMX8_MODULE_WITH_SSH and false gives PT_IMX8_MODULE. The bracketed part of
			// the instance label is dropped from Name.
			MDNSServiceItem item = Discover("_workstation._tcp", "imx8mp-0007 [00:11:22:33:44:55]", "imx8mp-0007.local", new string[0], "192.0.2.40");

			var device = new SimPadDevice(item, ManikinFamilyType.LinkBox, hasSSH);

			Assert.Equal(platform, device.Platform);
			Assert.True(device.IsPlusPlatform);
			Assert.False(device.IsClassicDevice);
			Assert.Equal("imx8mp-0007", device.Name);
			Assert.Equal("", device.Serial);
			Assert.Equal("Unknown manikin, 192.0.2.40", device.Description);
		}

		[Fact]
		public void ServiceWithNoAddressYetIsARetryableError()
		{
			// No addresses are passed, so the answer has no A record and the constructor throws.
			MDNSServiceItem item = Discover("_ssh._tcp", "Room 3", "simpad-cd0003.local", new[] { "ver=8.0.0" });

			var error = Assert.Throws<ApplicationException>(() => new SimPadDevice(item, ManikinFamilyType.SimPad, true));
			Assert.Contains("please try again", error.Message);
		}

		/// <summary>
		/// One answer for an instance of serviceType with all its records, as a responder sends it.
		/// </summary>
		internal static MDNSServiceItem Discover(string serviceType, string instanceName, string host, string[] txt, params string[] addresses)
		{
			var resolver = new BonjourResolver(new List<string> { serviceType });
			// The name is built as an array of labels, so an instance name with spaces or brackets
			// stays one label; for example "Lab 2" and "_simlink._tcp" give the labels Lab 2,
			// _simlink, _tcp, local.
			DomainName instance = new DomainName(new[] { instanceName }.Concat(serviceType.Split('.')).Concat(new[] { "local" }).ToArray());
			var records = new List<ResourceRecord>
			{
				new PTRRecord { Name = serviceType + ".local", DomainName = instance },
				new SRVRecord { Name = instance, Target = host, Port = 22 },
				new TXTRecord { Name = instance, Strings = txt.ToList() },
			};
			// One A record is made per address, all under the SRV target host; an empty address
			// list adds none.
			records.AddRange(addresses.Select(address => new ARecord { Name = host, Address = IPAddress.Parse(address) }));
			Receive(resolver, records.ToArray());
			return resolver.GetServiceList().Values.Single();
		}

		/// <summary>
		/// Hands the resolver an answer as it comes off the wire.
		/// </summary>
		private static void Receive(BonjourResolver resolver, params ResourceRecord[] records)
		{
			// QR marks the message as a response and AA as authoritative; the round trip through
			// ToByteArray and Read hands the resolver records as they are decoded from the wire.
			var answer = new Message { QR = true, AA = true };
			answer.Answers.AddRange(records);
			resolver.Receive((Message)new Message().Read(answer.ToByteArray()), null);
		}
	}
}
