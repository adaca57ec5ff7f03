// Replacement for the updater's download library (UpdaterHelper): an HTTP download into a target file on
// a thread of its own. While it is unfinished, "<target>.download" records what is being fetched, so a
// later download of the same address and version asks only for the bytes that the target lacks.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using Lleap.Common.Logger;

namespace UpdaterHelper
{
	[DataContract]
	public class DownloadInfo
	{
		[DataMember]
		public string url;
		[DataMember]
		public string target;
		[DataMember]
		public string version;
		/// <summary>
		/// The whole size, 0 while it is not known.
		/// </summary>
		[DataMember]
		public long size;
		/// <summary>
		/// The bytes in the target so far.
		/// </summary>
		public long position;
	}

	public class Downloader
	{
		private const string PartialSuffix = ".download";
		private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(DownloadInfo));

		private volatile bool _closed;
		private volatile HttpWebRequest _request;

		/// <summary>
		/// Raised when the target is whole, with its DownloadInfo as the sender.
		/// </summary>
		public event AsyncCompletedEventHandler DownloadComplete;
		public event Action<string> DownloadError;
		/// <summary>
		/// The bytes in the target so far and the whole size.
		/// </summary>
		public event Action<long, long> ProgressChanged;

		/// <summary>
		/// The unfinished download of this address and version into target, where there is one, else a new one.
		/// </summary>
		public DownloadInfo GetDownloadInfo(Uri url, string target, Version version)
		{
			DownloadInfo partial = LoadPartialInfo(target);
			if (partial.target != null && partial.url == url.ToString() && partial.version == version.ToString())
			{
				return partial;
			}
			return new DownloadInfo { url = url.ToString(), target = target, version = version.ToString() };
		}

		/// <summary>
		/// The record of an unfinished download into target; one with a null target where there is none.
		/// </summary>
		public DownloadInfo LoadPartialInfo(string target)
		{
			string file = target + PartialSuffix;
			if (!File.Exists(file) || !File.Exists(target))
			{
				return new DownloadInfo();
			}
			DownloadInfo info;
			using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				info = (DownloadInfo)Serializer.ReadObject(stream);
			}
			info.position = new FileInfo(target).Length;
			return info;
		}

		/// <summary>
		/// Starts the download and returns; the events tell how it goes.
		/// </summary>
		public void Download(Uri url, string target, Version version)
		{
			_closed = false;
			new Thread(() => Run(url, target, version)) { IsBackground = true, Name = "Download " + url }.Start();
		}

		/// <summary>
		/// Stops a running download without an event; what it fetched stays for a later download to go on from.
		/// </summary>
		public void Close()
		{
			_closed = true;
			_request?.Abort();
		}

		/// <summary>
		/// Progress is only told: a listener that fails is logged, and the download goes on.
		/// </summary>
		private void ReportProgress(DownloadInfo info)
		{
			try
			{
				ProgressChanged?.Invoke(info.position, info.size);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "A progress listener of the download of " + info.url + " failed");
			}
		}

		private void Run(Uri url, string target, Version version)
		{
			try
			{
				DownloadInfo info = GetDownloadInfo(url, target, version);
				_request = (HttpWebRequest)WebRequest.Create(url);
				if (info.position > 0)
				{
					_request.AddRange(info.position);
				}
				using (HttpWebResponse response = (HttpWebResponse)_request.GetResponse())
				{
					bool resumed = response.StatusCode == HttpStatusCode.PartialContent;
					if (!resumed)
					{
						info.position = 0;
					}
					info.size = response.ContentLength < 0 ? 0 : info.position + response.ContentLength;
					using (FileStream stream = new FileStream(target + PartialSuffix, FileMode.Create, FileAccess.Write, FileShare.Read))
					{
						Serializer.WriteObject(stream, info);
					}
					using (Stream source = response.GetResponseStream())
					using (FileStream output = new FileStream(target, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
					{
						byte[] buffer = new byte[81920];
						int read;
						while (!_closed && (read = source.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, read);
							output.Flush();
							info.position += read;
							ReportProgress(info);
						}
					}
				}
				if (_closed)
				{
					return;
				}
				if (info.size > 0 && info.position < info.size)
				{
					throw new IOException($"The download of {url} ended after {info.position} of {info.size} bytes");
				}
				File.Delete(target + PartialSuffix);
				info.size = info.position;
				DownloadComplete?.Invoke(info, new AsyncCompletedEventArgs(null, false, null));
			}
			catch (Exception ex)
			{
				if (!_closed)
				{
					DownloadError?.Invoke($"Download of {url} failed: {ex.Message}");
				}
			}
		}
	}
}
