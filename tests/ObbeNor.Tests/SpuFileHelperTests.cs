/*
 * Tests SpuFileHelper on a small Joliet ISO 9660 image that BuildImage writes into a fresh
 * temporary folder.
 */
using System;
using System.IO;
using System.Text;
using DiscUtils.Iso9660;
using Xunit;

namespace ObbeNor.Tests
{
	public class SpuFileHelperTests
	{
		internal static string BuildImage(string fileName, string innerPath, string content)
		{
			// A new GUID folder on each call keeps images with the same file name apart.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var builder = new CDBuilder { UseJoliet = true, VolumeIdentifier = "SPU" };
			builder.AddFile("README.TXT", Encoding.ASCII.GetBytes("image"));
			if (innerPath != null)
				builder.AddFile(innerPath, Encoding.ASCII.GetBytes(content));
			builder.Build(path);
			return path;
		}

		[Fact]
		public void ExtractSpuVersionReadsTheSystemVersionFileInsideTheImage()
		{
			string image = BuildImage("simpad-upgrade.spu", @"etc\vs2_sysversion", "9.4.1.22-r7\n");

			Assert.Equal(new Version(9, 4, 1, 22), SpuFileHelper.ExtractSPUVersion(image));
			Assert.Contains("/etc/vs2_sysversion", SpuFileHelper.ExtractSPUFileIndex(image));
		}
	}
}
