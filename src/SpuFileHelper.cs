/*
 * Reads SPU files as containers, either to list the paths inside or to find the version they
 * carry, with a helper that recognises the empty fallback version.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObbeNor
{
	internal static class SpuFileHelper
	{
		/// <summary>
		/// Joins every container path with newlines; any failure is logged and yields null.
		/// </summary>
		public static string ExtractSPUFileIndex(string filename)
		{
			try
			{
				var containerReader = ContainerReaderFactory.CreateDefault();
				var paths = containerReader.EnumeratePaths(filename);

				return string.Join(Environment.NewLine, paths);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to get file listing from spu file");
			}
			return null;
		}

		public static Version ExtractSPUVersion(string filename)
		{
			try
			{
				var isoReader = new DiscIsoContainerReader();

				var container = isoReader.EnumeratePaths(filename).ToList();

				var exact = container.FirstOrDefault(p => string.Equals(Path.GetFileName(p), "vs2_sysversion", StringComparison.OrdinalIgnoreCase));
				if (!string.IsNullOrEmpty(exact))
				{
					using (var s = isoReader.OpenRead(filename, exact))
					using (var sr = new StreamReader(s, true))
					{
						var text = (sr.ReadToEnd() ?? string.Empty).Trim();
						int dash = text.LastIndexOf('-');
						if (dash > 0) text = text.Substring(0, dash);

						Version v;
						if (Version.TryParse(text, out v))
						{
							return v;
						}
					}
				}

				// Fallback: a version in the file name after _ or - and followed by a dot, e.g.
				// image_9.4.0.116.spu gives 9.4.0.116. Empty number groups still match but make
				// the Version constructor throw, which is caught below.
				var rx = new Regex(@"[_-]([0-9]*\.[0-9]*\.[0-9]*\.[0-9]*)\.", RegexOptions.None, TimeSpan.FromSeconds(1));
				var match = rx.Match(filename);
				if (match.Success)
				{
					return new Version(match.Groups[1].Value);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to get version from spu file");
			}
			return new Version();
		}

		public static bool IsUndefinedVersion(Version version)
		{
			// new Version() has Major and Minor 0 and Build and Revision -1, so this matches the
			// fallback result, a null and also a parsed 0.0, but not 0.0.0.
			return version == null || (version.Major == 0 && version.Minor == 0 && version.Build == -1 && version.Revision == -1);
		}
	}
}
