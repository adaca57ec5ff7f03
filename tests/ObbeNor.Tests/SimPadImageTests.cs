/*
 * Tests the image feed lookup, the download into the shared updates folder, reading the group from
 * an image file name, and choosing the newest installer image. LocalHttpServer serves byte arrays
 * from its Files map on a free loopback port and points AutoUpdateURLHelper.ServerSetting at
 * itself, so the view models fetch both the feed and the images from it. ServeFeed stores the JSON
 * feed under FeedPath. Every file a test writes into UpdatesFolder is removed in a finally block,
 * because SimPadUpgradeStepTests uses the same folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ObbeNor.SimPad.Download;
using UnifiedTools_CS;
using Xunit;

namespace ObbeNor.Tests
{
	/// <summary>
	/// The control units' images: the update feed and download, and the shared updates folder.
	/// </summary>
	public class SimPadImageTests
	{
		/// <summary>
		/// The feed's path relative to the server root; ServeFeed prefixes it with "/" so that it
		/// matches the request's AbsolutePath.
		/// </summary>
		private const string FeedPath = "software/release/SimPad/Updates-imx6-imx8/updates.json";
		/// <summary>
		/// The machine-wide application data folder that the download and installer code read and
		/// write; the test classes do not isolate it.
		/// </summary>
		internal static readonly string UpdatesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "SFNW", "Updates");

		[Fact]
		public void GetAvailableDownloadVersionTakesTheFirstEntryOfTheGroupFromTheFeed()
		{
			using (var server = new LocalHttpServer())
			{
				// Keys start with "/" because Serve looks files up by the request's AbsolutePath.
				server.Files["/image.spu"] = new byte[1234];
				// The group "plus2" has two entries; the lookup takes 9.4.1-22, the first in feed
				// order, even though 9.5.0-1 is higher.
				server.ServeFeed(("plus", "9.3.0-5", "other.spu"), ("plus2", "9.4.1-22", "image.spu"), ("plus2", "9.5.0-1", "newer.spu"));

				SimPadMissingImageViewmodel.AvailableUpdate update = SimPadMissingImageViewmodel.GetAvailableDownloadVersion("plus2");

				Assert.Equal("9.4.1.22", update.UpdateData.version);
				Assert.Equal(server.Url("image.spu"), update.UpdateData.url);
				// The size is the length served by the server; Serve sets Content-Length for HEAD
				// requests too.
				Assert.Equal(1234, update.Size);
				// The target file name is built as "SimPadLinkBox_" + group + "_" + version +
				// ".spu".
				Assert.Equal("SimPadLinkBox_plus2_9.4.1.22.spu", Path.GetFileName(update.TargetFilename));
				Assert.Null(SimPadMissingImageViewmodel.GetAvailableDownloadVersion("classic"));
			}
		}

		[Fact]
		public void DownloadedImageReplacesTheOlderImagesOfItsGroupInTheUpdatesFolder()
		{
			// A GUID makes the content unique, so a file left over from an earlier run cannot pass
			// the byte comparison.
			byte[] image = Encoding.ASCII.GetBytes("image " + Guid.NewGuid());
			Directory.CreateDirectory(UpdatesFolder);
			string older = Path.Combine(UpdatesFolder, "SimPadLinkBox_plus2_9.0.0.1.spu");
			string otherGroup = Path.Combine(UpdatesFolder, "SimPadLinkBox_plus_9.0.0.1.spu");
			// The feed version "9.6.0-r7" is expected to turn into 9.6.0, with the non-numeric
			// part after the dash dropped.
			string copied = Path.Combine(UpdatesFolder, "SimPadLinkBox_plus2_9.6.0.spu");
			File.WriteAllText(older, "older");
			File.WriteAllText(otherGroup, "other group");
			try
			{
				using (var server = new LocalHttpServer())
				using (var closed = new ManualResetEventSlim())
				{
					server.Files["/image.spu"] = image;
					server.ServeFeed(("plus2", "9.6.0-r7", "image.spu"));
					bool? result = null;

					// Constructing the model starts the download; the callback receives the result
					// and releases the wait below.
					var model = new SimPadMissingImageViewmodel(ok => { result = ok; closed.Set(); }, false, true, SimPadPlatformType.PT_CAN_CPU_MODULE2);
					// Wait returns false after 30 seconds, so a download that hangs fails the test
					// instead of blocking it.
					Assert.True(closed.Wait(TimeSpan.FromSeconds(30)), "the download did not end");
					model.StopTicker();

					Assert.True(result);
					Assert.Equal(image, File.ReadAllBytes(copied));
					Assert.False(File.Exists(older));
					Assert.True(File.Exists(otherGroup));
				}
			}
			finally
			{
				File.Delete(older);
				File.Delete(otherGroup);
				File.Delete(copied);
			}
		}

		[Fact]
		public void DownloadWhoseCopyToTheUpdatesFolderFailsIsShownAsFailed()
		{
			// A folder in the place of the image makes the copy fail.
			string blocked = Path.Combine(UpdatesFolder, "SimPadLinkBox_plus2_9.6.1.spu");
			// An existing folder at the target file's path makes the copy fail. Directory.Delete
			// in the finally block is not recursive, which works because the folder stays empty.
			Directory.CreateDirectory(blocked);
			try
			{
				using (var server = new LocalHttpServer())
				{
					server.Files["/image.spu"] = new byte[10];
					server.ServeFeed(("plus2", "9.6.1", "image.spu"));
					bool closed = false;

					var model = new SimPadMissingImageViewmodel(ok => closed = true, false, true, SimPadPlatformType.PT_CAN_CPU_MODULE2);
					// StopTicker is called before the wait here, and the download still goes on to
					// fail.
					model.StopTicker();

					Assert.True(SpinWait.SpinUntil(() => model.IsDownloadFailed, TimeSpan.FromSeconds(30)), "the failed copy was not shown");
					// On failure the model leaves the downloading state and never invokes the
					// close callback.
					Assert.False(model.IsDownloading || closed);
				}
			}
			finally
			{
				Directory.Delete(blocked);
			}
		}

		[Fact]
		public void UsbImageGroupComesFromTheFileNameNotFromItsFolder()
		{
			var model = new SimPadMissingImageViewmodel(ok => { }, true, true, SimPadPlatformType.PT_CAN_CPU_MODULE2);
			model.StopTicker();
			// The folder name holds no group, so "plus2" can only come from the segment between
			// "SimPadLinkBox_" and the version.
			string image = Path.Combine(Path.GetTempPath(), "usb_stick", "SimPadLinkBox_plus2_9.4.1.22.spu");

			// The method is private and is reached by name, so renaming it breaks this test.
			Assert.Equal("plus2", typeof(SimPadMissingImageViewmodel).GetMethod("ExtractGroupTypeFromFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { image }));
		}

		[Fact]
		public void InstallerSimPadVersionPicksTheHighestVersionOfThePlatformGroup()
		{
			Directory.CreateDirectory(UpdatesFolder);
			var files = new[] { "SimPadLinkBox_classic_9.9.0.1.vs2", "SimPadLinkBox_classic_9.10.0.2.vs2", "SimPadLinkBox_plus_9.20.0.0.spu" }
				.Select(name => Path.Combine(UpdatesFolder, name)).ToList();
			foreach (string file in files)
			{
				// BuildImage produces an image file carrying the given name, and the copy
				// overwrites any file left from an earlier run.
				File.Copy(SpuFileHelperTests.BuildImage(Path.GetFileName(file), null, null), file, true);
			}
			try
			{
				Version version;
				string upgradeFile;

				Assert.True(SimPadUSBViewModel.InstallerSimPadVersion(SimPadPlatformType.PT_LINKBOX, out version, out upgradeFile));
				Assert.Equal(new Version(9, 10, 0, 2), version);
				Assert.Equal(files[1], upgradeFile);
			}
			finally
			{
				files.ForEach(File.Delete);
			}
		}

		/// <summary>
		/// The update server on 127.0.0.1, on a free port that the update-address helper's setting is pointed at.
		/// </summary>
		internal sealed class LocalHttpServer : IDisposable
		{
			private readonly HttpListener _listener = new HttpListener();
			private readonly int _port;

			public LocalHttpServer()
			{
				// Binding a TcpListener to port 0 lets the system pick a free port; the probe is
				// stopped so that HttpListener can bind the same port.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				_port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				// Url("") ends in "/", which HttpListener requires for a prefix.
				_listener.Prefixes.Add(Url(""));
				_listener.Start();
				// A background thread does not keep the test process alive.
				new Thread(Serve) { IsBackground = true }.Start();
				// AppSettings is process-wide, so the most recently created server is the one the
				// code under test contacts.
				ConfigurationManager.AppSettings[AutoUpdateURLHelper.ServerSetting] = Url("");
			}

			public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

			public string Url(string path) => $"http://127.0.0.1:{_port}/{path}";

			/// <summary>
			/// The feed lists each (group, version, file on this server) in the order given.
			/// </summary>
			public void ServeFeed(params (string group, string version, string file)[] entries)
			{
				// Each entry becomes {"simpadtype":group,"version":version,"url":Url(file)}, kept
				// in the order given, which is the order the lookup walks.
				string updates = string.Join(",", entries.Select(e => $"{{\"simpadtype\":\"{e.group}\",\"version\":\"{e.version}\",\"url\":\"{Url(e.file)}\"}}"));
				Files["/" + FeedPath] = Encoding.UTF8.GetBytes("{\"updates\":[" + updates + "]}");
			}

			private void Serve()
			{
				while (true)
				{
					HttpListenerContext context;
					try
					{
						// After Dispose closes the listener, GetContext throws, and that exception
						// ends the thread.
						context = _listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					byte[] content;
					if (Files.TryGetValue(context.Request.Url.AbsolutePath, out content))
					{
						context.Response.ContentLength64 = content.Length;
						// A HEAD request gets only the Content-Length, which is what a size check
						// needs.
						if (context.Request.HttpMethod != "HEAD")
						{
							context.Response.OutputStream.Write(content, 0, content.Length);
						}
					}
					else
					{
						// Any path missing from Files gets a 404 with no body.
						context.Response.StatusCode = 404;
					}
					context.Response.Close();
				}
			}

			public void Dispose()
			{
				_listener.Close();
			}
		}
	}
}
