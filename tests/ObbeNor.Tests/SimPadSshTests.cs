using System;
using System.Net.Sockets;
using Renci.SshNet;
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

	public class SimPadSshTests
	{
		public SimPadSshTests()
		{
			SimPadDeviceStandIn.Require();
		}

		private static string Run(SimPadPlatformType platform, string command, string hostKeyAlgorithm)
		{
			using (var ssh = new SshClient(SimPadDeviceStandIn.Host, Constants.SimPadUserName(platform), Constants.GetRsaKey(platform)))
			{
				Constants.SetupConnection(platform, ssh.ConnectionInfo);
				ssh.Connect();
				Assert.Equal(hostKeyAlgorithm, ssh.ConnectionInfo.CurrentHostKeyAlgorithm);
				return ssh.RunCommand(command).Result.Trim();
			}
		}

		[Fact]
		public void ConstantsKeysLogInToClassicAndToPlusUnits()
		{
			Assert.Equal("7.3.2-41", Run(SimPadPlatformType.PT_LINKBOX, "cat /var/lib/vitalsim2/system/system_version", "ssh-ed25519"));
			// The Plus account takes rsa-sha2-256 signatures only, and the device signs with its RSA host
			// key only in SHA-256 or SHA-512 (SSH.NET names the host key by the key's own name).
			Assert.Equal("9.4.1.116-release", Run(SimPadPlatformType.PT_CAN_CPU_MODULE2, "cat /opt/simpad/etc/system-version", "ssh-rsa"));
		}
	}
}
