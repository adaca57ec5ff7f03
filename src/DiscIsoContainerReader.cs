using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Streams;

namespace ObbeNor
{
    /// <summary>
    /// ISO 9660 reader on top of DiscUtils.Iso9660.CDReader
    /// </summary>
    public sealed class DiscIsoContainerReader : IContainerReader
    {
        // VFS root used by DiscUtils for string paths
        private static readonly string VfsRoot = "\\";

        // External/Unix path used by IContainerReader
        private static readonly string ExtRoot = "/";

        // Separators
        private const char VfsSep = '\\'; // backslash for DiscUtils API
        private const char ExtSep = '/';  // forward slash for IContainerReader

        public ContainerKinds SupportedKinds { get { return ContainerKinds.Iso | ContainerKinds.Udf; } }

        /// <summary>
        /// Lists every file in the image as a "/"-rooted path with any ISO ";n" version removed;
        /// the list is built in full before the image is closed.
        /// </summary>
        public IEnumerable<string> EnumeratePaths(string containerPath)
        {
            var paths = new List<string>();
            using (var fs = OpenStream(containerPath))
            {
                var vfs = OpenVfs(fs);
                using (vfs as IDisposable)
                {
                    paths = EnumerateLinq(vfs, VfsRoot).ToList();
                }
            }
            return paths;
        }

        public bool ContainsFile(string containerPath, Func<string, bool> predicate)
        {
            using (var fs = OpenStream(containerPath))
            {
                var vfs = OpenVfs(fs);
                using (vfs as IDisposable)
                {
                    // Stops at the first path the predicate accepts; subfolders are searched only
                    // after the files in the current folder.
                    return ContainsLinq(vfs, VfsRoot, predicate);
                }
            }
        }

        /// <summary>
        /// Returns an in-memory copy, so the stream stays usable after the image file is closed.
        /// </summary>
        public Stream OpenRead(string containerPath, string innerPath)
        {
            using (var fs = OpenStream(containerPath))
            {
                var vfs = OpenVfs(fs);
                using (vfs as IDisposable)
                {
                    var vfsPath = NormalizeToVfs(innerPath);
                    try
                    {
                        using (SparseStream src = vfs.OpenFile(vfsPath, FileMode.Open, FileAccess.Read))
                        {
                            MemoryStream ms = new MemoryStream();
                            src.CopyTo(ms);
                            ms.Position = 0;
                            return ms;
                        }
                    }
                    catch (Exception)
                    {
                        // If the exact path fails, the file is looked for by name in its folder,
                        // ignoring case and any ";n" version suffix.
                        string dirVfs = VfsDirectoryName(vfsPath);
                        if (string.IsNullOrEmpty(dirVfs)) dirVfs = VfsRoot;

                        string onlyName = Path.GetFileName(ToExternal(vfsPath));

                        var realItem = vfs.GetFiles(dirVfs)
                                          .Select(fn => VfsFileName(fn))
                                          .FirstOrDefault(fn =>
                                          {
                                              var full = CombineVfs(dirVfs, fn);
                                              var ext = ToExternal(full);
                                              return String.Equals(Path.GetFileName(ext), onlyName, StringComparison.OrdinalIgnoreCase);
                                          });

                        if (realItem == null)
                            throw;

                        var realVfs = CombineVfs(dirVfs, realItem);
                        using (SparseStream src = vfs.OpenFile(realVfs, FileMode.Open, FileAccess.Read))
                        {
                            MemoryStream ms = new MemoryStream();
                            src.CopyTo(ms);
                            ms.Position = 0;
                            return ms;
                        }
                    }
                }
            }
        }

        private static FileStream OpenStream(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        private static IFileSystem OpenVfs(Stream s)
        {
            try
            {
                // UDF is tried first; if that fails the stream is rewound and read as ISO 9660
                // with Joliet names.
                return new DiscUtils.Udf.UdfReader(s);
            }
            catch
            {
                s.Position = 0;
                return new CDReader(s, joliet: true);
            }
        }

        /// <summary>
        /// Depth-first: files in subfolders come before the files of the current folder.
        /// </summary>
        private static IEnumerable<string> EnumerateLinq(IFileSystem vfs, string dirVfs)
        {
            // files of this dir (normalized to "/..."),
            return vfs.GetDirectories(dirVfs).SelectMany(d => EnumerateLinq(vfs, d))
            .Concat(vfs.GetFiles(dirVfs).Select(f =>
            {
                var name = VfsFileName(f);
                return ToExternal(CombineVfs(dirVfs, name));
            }));
        }

        private static bool ContainsLinq(IFileSystem vfs, string dirVfs, Func<string, bool> predicate)
        {
            // own files
            if (vfs.GetFiles(dirVfs)
                   .Select(f => ToExternal(CombineVfs(dirVfs, VfsFileName(f))))
                   .Any(predicate))
                return true;

            // recursive: during scanning the subfolders
            return vfs.GetDirectories(dirVfs).Any(d => ContainsLinq(vfs, d, predicate));
        }

        // -------- path helpers --------

        // DiscUtils separates with '\' on every platform, so its paths are split on that and not on the OS's separator.
        private static string VfsFileName(string vfsPath)
        {
            return vfsPath.Substring(vfsPath.LastIndexOf(VfsSep) + 1);
        }

        private static string VfsDirectoryName(string vfsPath)
        {
            return vfsPath.Substring(0, Math.Max(0, vfsPath.LastIndexOf(VfsSep)));
        }

        private static string CombineVfs(string left, string right)
        {
            // left should be a VFS path starting with '\'
            string combined = Path.Combine(
                string.IsNullOrEmpty(left) ? VfsRoot : left.TrimEnd(VfsSep, ExtSep, Path.DirectorySeparatorChar),
                right ?? string.Empty);

            // normalize separators to the DiscUtils style backslashes
            combined = combined.Replace(Path.AltDirectorySeparatorChar, VfsSep).Replace(ExtSep, VfsSep);

            // ensures that it starts with '\'
            if (!combined.StartsWith(VfsRoot, StringComparison.Ordinal)) combined = VfsSep + combined;

            // Always a single leading backslash, for example "\apps" and "b.txt" give
            // "\apps\b.txt".
            return combined;
        }

        /// <summary>
        /// Converts a DiscUtils/VFS path (backslashes) into an external/Unix path (forward slashes).
        /// e.g. "\apps\file.txt" => "/apps/file.txt"
        /// </summary>
        private static string ToExternal(string vfsPath)
        {
            if (string.IsNullOrEmpty(vfsPath)) return ExtRoot;

            string ext = vfsPath.Replace(VfsSep, ExtSep).Replace(Path.AltDirectorySeparatorChar, ExtSep);
            // ensure it starts with '/'
            if (!ext.StartsWith(ExtRoot)) ext = ExtSep + ext;
            // For example "\APPS\FILE.TXT;1" becomes "/APPS/FILE.TXT".
            return StripIsoVersionFromExternal(ext);
        }

        /// <summary>
        /// Converts an external (Unix style) path into a VFS path (backslashes).
        /// e.g. "/apps/file.txt" => "\apps\file.txt"
        /// </summary>
        private static string NormalizeToVfs(string external)
        {
            // Empty or blank input maps to the image root.
            if (string.IsNullOrWhiteSpace(external)) return VfsRoot;

            string vfs = external.Replace(ExtSep, VfsSep).Replace(Path.AltDirectorySeparatorChar, VfsSep).Replace(Path.DirectorySeparatorChar, VfsSep);
            if (!vfs.StartsWith(VfsRoot)) vfs = VfsSep + vfs;
            return vfs;
        }

        private static string StripIsoVersionFromExternal(string extPath)
        {
            if (string.IsNullOrEmpty(extPath)) return extPath;

            // Split into directory and file (keeping exactly one root slash style '/')
            int slash = extPath.LastIndexOf('/');
            string dir = (slash >= 0) ? extPath.Substring(0, slash + 1) : "";
            string file = (slash >= 0) ? extPath.Substring(slash + 1) : extPath;

            // ---- strip ISO 9660 file version: name;ver (where ver is 1..32767) ----
            file = RemoveIsoVersionSuffix(file);

            // Normalize the directory part again
            return NormalizeExternal(dir, file);
        }

        private static string RemoveIsoVersionSuffix(string file)
        {
            // Only an all-digit suffix after the last ';' is treated as a version; "a;b" is left
            // unchanged.
            int semi = file.LastIndexOf(';');
            if (semi < 0) return file;

            // ensure the suffix after ';' is numeric
            for (int i = semi + 1; i < file.Length; i++)
            {
                char ch = file[i];
                if (ch < '0' || ch > '9')
                    return file; // not a version suffix (let other rules handle it)
            }

            // "README.;1" becomes "README", without a trailing dot.
            string stripped = file.Substring(0, semi);

            // Common in real ISOs: "NAME." + ";" + "1" -> trailing dot is intentional, but may show up as extra char in naive parsing
            if (stripped.EndsWith(".", StringComparison.Ordinal))
                stripped = stripped.Substring(0, stripped.Length - 1);

            return stripped;
        }

        /// <summary>
        /// Combines external dir and file pieces into a cleaned external path.
        /// Ensures single leading slash and single separators.
        /// </summary>
        private static string NormalizeExternal(string dir, string file)
        {
            // dir already ends with '/', file might be ""
            string combined = (dir + file).Replace(VfsSep, ExtSep);
            if (!combined.StartsWith(ExtRoot, StringComparison.Ordinal)) combined = ExtSep + combined;
            return combined;
        }
    }
}
