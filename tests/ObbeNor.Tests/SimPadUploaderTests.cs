using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The stand-in SSH device (stubs/simpad-device/start) on 127.0.0.1:22.
	/// </summary>
	internal static class SimPadDeviceStandIn
	{
		public const string Host = "127.0.0.1";

		public static void Require()
		{
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(Host, 22);
				}
			}
			catch (SocketException e)
			{
				throw new InvalidOperationException("The stand-in SSH device is not running on 127.0.0.1:22: run stubs/simpad-device/start as root first (README).", e);
			}
		}
	}

	/// <summary>
	/// The jobs that talk to a unit over SSH, against the stand-in device (stubs/simpad-device/start),
	/// which keeps the state of its classic unit under /data and of its Plus units under /home/simpad.
	/// </summary>
	public class SimPadUploaderTests
	{
		private const string Host = SimPadDeviceStandIn.Host;
		private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

		public SimPadUploaderTests()
		{
			SimPadDeviceStandIn.Require();
		}

		private static string NewLocalFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void GetVersionReadsTheClassicAndThePlusSystemVersion()
		{
			Assert.Equal(new Version(7, 3, 2, 41), SimPadUploader.GetVersion(SimPadPlatformType.PT_LINKBOX, Host));
			Assert.Equal(new Version(9, 4, 1, 116), SimPadUploader.GetVersion(SimPadPlatformType.PT_SIMPAD_PLUS, Host));
		}

		[Fact]
		public void GetSerialReadsNvramOrElseTheProductData()
		{
			Assert.Equal("SP-20431", new SimPadUploader(SimPadPlatformType.PT_LINKBOX_PLUS, Host, Timeout).GetSerial(SimPadPlatformType.PT_LINKBOX_PLUS));
			// The classic unit's nvram holds no serial, so vs2-vpd gives it.
			Assert.Equal("VS2-10071", new SimPadUploader(SimPadPlatformType.PT_SIMPAD, Host, Timeout).GetSerial(SimPadPlatformType.PT_SIMPAD));
		}

		[Fact]
		public void UploadedImageIsInstalledFromTheUpgradeFolder()
		{
			string name = Guid.NewGuid().ToString("N") + ".vs2";
			string image = Path.Combine(NewLocalFolder(), name);
			File.WriteAllText(image, "image");
			var uploader = new SimPadUploader(SimPadPlatformType.PT_SIMPAD, Host, Timeout);

			uploader.Upload(SimPadPlatformType.PT_SIMPAD, image, name);
			Assert.Equal(SimPadServerStatus.Progress, uploader.ServerStatus);
			uploader.PerformUpgrade(SimPadPlatformType.PT_SIMPAD, name);

			Assert.Equal(SimPadServerStatus.Succeeded, uploader.ServerStatus);
			Assert.Contains("/data/" + name + " 5 bytes", File.ReadAllText("/data/.vs2-installed"));
		}

		[Fact]
		public void DownloadsThePlusUpdateLogAndThePlus2LogsThatListFilesFinds()
		{
			string folder = NewLocalFolder();
			string updateLog = Constants.SimPadUpgradeLogFolder(SimPadPlatformType.PT_SIMPAD_PLUS) + Constants.SimPadPlusUpgradeLogFile + Constants.SimPadPlusUpgradeLogFileExtension;
			var plus = new SimPadUploader(SimPadPlatformType.PT_SIMPAD_PLUS, Host, Timeout);
			plus.Download(SimPadPlatformType.PT_SIMPAD_PLUS, updateLog, Path.Combine(folder, "update.log"));
			Assert.Equal(SimPadServerStatus.Progress, plus.ServerStatus);
			Assert.Equal(File.ReadAllText(updateLog), File.ReadAllText(Path.Combine(folder, "update.log")));

			var plus2 = new SimPadUploader(SimPadPlatformType.PT_SIMPAD_PLUS2, Host, Timeout);
			string[] logs = plus2.ListFiles(Constants.SimPadUpgradeLogFolder(SimPadPlatformType.PT_SIMPAD_PLUS2), Constants.SimPadPlus2UpgradeLogFile);
			Assert.Contains("/opt/simpad/var/log/simpad.log.1", logs);
			plus2.Download(SimPadPlatformType.PT_SIMPAD_PLUS2, logs.Select(log => Tuple.Create(log, Path.Combine(folder, Path.GetFileName(log)))).ToList());
			Assert.Equal(SimPadServerStatus.Progress, plus2.ServerStatus);
			Assert.All(logs, log => Assert.Equal(File.ReadAllText(log), File.ReadAllText(Path.Combine(folder, Path.GetFileName(log)))));
		}

		[Fact]
		public void GeneratedTechnicalLogIsDownloaded()
		{
			var device = new SimPadDevice(SimPadDeviceTests.Discover("_simmonitor._tcp", "CPU 1", "cpu-module-0042.local", new string[0], Host), ManikinFamilyType.CPUModule, true);
			string remote = "/tmp/" + Guid.NewGuid().ToString("N") + "-sysinfo.dat";
			string local = Path.Combine(NewLocalFolder(), "sysinfo.dat");
			var uploader = new SimPadUploader(device.Platform, Host, Timeout);

			uploader.GenerateLogFile(device, remote);
			Assert.Equal(SimPadServerStatus.Succeeded, uploader.ServerStatus);
			uploader.Download(device.Platform, remote, local);

			Assert.Contains("9.4.1.116-release", File.ReadAllText(local));
		}

		[Fact]
		public void QuaviTecWritesTheManikinSerial()
		{
			string serial = "QT-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var uploader = new SimPadUploader(SimPadPlatformType.PT_LINKBOX_PLUS2, Host, Timeout);

			uploader.QuaviTec(SimPadPlatformType.PT_LINKBOX_PLUS2, serial);

			Assert.Equal(SimPadServerStatus.Succeeded, uploader.ServerStatus);
			Assert.Contains("LM_MANIKIN_SERIAL=" + serial, File.ReadAllLines("/home/simpad/.nvram"));
		}

		[Fact]
		public void StartCanConfiguratorStartsTheService()
		{
			Func<int> started = () => File.ReadAllLines("/home/simpad/.systemctl-started").Count(unit => unit == "canconfig");
			int before = started();

			// The browser that it opens afterwards is missing here.
			new SimPadUploader(SimPadPlatformType.PT_CAN_CPU_MODULE2, Host, Timeout).StartCanConfigurator(SimPadPlatformType.PT_CAN_CPU_MODULE2);

			Assert.Equal(before + 1, started());
		}

		[Fact]
		public void DownloadOfAMissingFileEndsInError()
		{
			var statuses = new List<SimPadServerStatus>();
			var uploader = new SimPadUploader(SimPadPlatformType.PT_SIMPAD_PLUS, Host, Timeout);
			uploader.StatusChanged += (sender, status, message) => statuses.Add(status);

			uploader.Download(SimPadPlatformType.PT_SIMPAD_PLUS, "/opt/simpad/var/log/missing.log", Path.Combine(NewLocalFolder(), "missing.log"));

			Assert.Equal(SimPadServerStatus.Error, uploader.ServerStatus);
			Assert.Equal(SimPadServerStatus.Error, statuses.Last());
		}
	}
}
