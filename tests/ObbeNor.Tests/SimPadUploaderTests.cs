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

		internal static string NewLocalFolder()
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
			// A number after the dash of a four-part version has no place left and is dropped.
			Assert.Equal(new Version(9, 4, 0, 116), SimPadViewModel.GetVersion("9.4.0.116-32"));
		}

		[Fact]
		public void GetSerialReadsNvramOrElseTheProductDataOrElseTheLastUpdateFile()
		{
			Assert.Equal("SP-20431", new SimPadUploader(SimPadPlatformType.PT_LINKBOX_PLUS, Host, Timeout).GetSerial(SimPadPlatformType.PT_LINKBOX_PLUS));
			// The classic unit's nvram holds no serial, so vs2-vpd gives it.
			var classic = new SimPadUploader(SimPadPlatformType.PT_SIMPAD, Host, Timeout);
			Assert.Equal("VS2-10071", classic.GetSerial(SimPadPlatformType.PT_SIMPAD));

			// Without vs2-vpd the newest of the unit's two update files names the serial.
			const string productData = "/var/lib/vitalsim2/system/vs2-vpd";
			const string newer = "/data/SimPad_Update_VS2-20077.dat";
			File.Move(productData, productData + ".hidden");
			try
			{
				File.WriteAllText(newer, "update log");
				File.SetLastWriteTimeUtc(newer, DateTime.UtcNow.AddMinutes(1));
				Assert.Equal("VS2-20077", classic.GetSerial(SimPadPlatformType.PT_SIMPAD));
			}
			finally
			{
				File.Move(productData + ".hidden", productData);
				File.Delete(newer);
			}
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
