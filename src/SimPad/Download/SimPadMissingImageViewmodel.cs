/*
 * View model behind a dialog that obtains a missing SimPad or Link Box update image, either by
 * downloading it or by copying it from a removable drive. Unless it starts in USB-only mode, the
 * constructor queues a background lookup. GetAvailableDownloadVersion reads an updates JSON and
 * picks the first entry for the platform group, and the Downloader held in _downloaders fetches it
 * into a temp folder while Downloader_ProgressChanged reports progress. When every tracked
 * download reaches its size, Downloader_DownloadComplete copies the files into the shared Updates
 * folder, deletes older files of the same group and closes with true. A one-second timer rescans
 * removable drives whenever IsDownloadFailed is set, and CopyUSBImages copies the best image
 * found, sets ForcedUpgradeFile and closes.
 */
using Lleap.Ui.Base.Bases.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using UnifiedTools;
using UnifiedTools_CS;
using UpdaterHelper;
using static UnifiedTools.InstallationManager;
using static UnifiedTools_CS.AutoUpdateURLHelper;
using Timer = System.Timers.Timer;

namespace ObbeNor.SimPad.Download
{
    public class SimPadMissingImageViewmodel : NotifyPropertyChangedBase
    {
        private const string UPDATES_URL = @"https://cdn.example/software/release/SimPad/Updates-imx6-imx8/updates.json";

        /// <summary>
        /// Backs USBCheckOnly. When true, the constructor starts in the failed state, so only the
        /// USB scan path is active.
        /// </summary>
        private bool _usbOnly;
        private readonly SimPadPlatformType platform;
        /// <summary>
        /// Byte count from the HEAD request's Content-Length, zero if that header was missing.
        /// Downloader_ProgressChanged divides it by 1024 for DownloadSizeMB, so 2048000 becomes
        /// 2000.
        /// </summary>
        private long _downloadSize;

        /// <summary>
        /// Set only by CopyUSBImages, to the path of the copied image. The window passes it on to
        /// its caller after the dialog closes; after a download it stays null.
        /// </summary>
        public string ForcedUpgradeFile { get; set; }

        public bool USBCheckOnly
        {
            get
            {
                return _usbOnly;
            }
            set
            {
                _usbOnly = value;
                NotifyPropertyChanged(() => USBCheckOnly);
                // NotUSBCheckOnly is derived from the same field, so this one setter raises both
                // notifications.
                NotifyPropertyChanged(() => NotUSBCheckOnly);
            }
        }
        public bool NotUSBCheckOnly
        {
            get
            {
                return !_usbOnly;
            }
        }
        private bool _isPlusPlatform;

        /// <summary>
        /// Fixed at construction with no setter, so IsPlusDevice and IsClassicDevice never raise
        /// change notifications.
        /// </summary>
        public bool IsPlusDevice
        {
            get
            {
                return _isPlusPlatform;
            }
        }
        public bool IsClassicDevice
        {
            get
            {
                return !_isPlusPlatform;
            }
        }
        private bool _isDownloading;

        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                _isDownloading = value;
                NotifyPropertyChanged(() => IsDownloading);
            }
        }
        private bool _isDownloadFailed;

        public bool IsDownloadFailed
        {
            get
            {
                return _isDownloadFailed;
            }
            set
            {
                _isDownloadFailed = value;
                NotifyPropertyChanged(() => IsDownloadFailed);
            }
        }
        private int _downloadProgressMB;

        public int DownloadProgressMB
        {
            get
            {
                return _downloadProgressMB;
            }
            set
            {
                _downloadProgressMB = value;
                NotifyPropertyChanged(() => DownloadProgressMB);
            }
        }
        /// <summary>
        /// Shows 100 until the first progress event replaces it with _downloadSize / 1024.
        /// </summary>
        private int _downloadSizeMB = 100;

        public int DownloadSizeMB
        {
            get
            {
                return _downloadSizeMB;
            }
            set
            {
                _downloadSizeMB = value;
                NotifyPropertyChanged(() => DownloadSizeMB);
            }
        }
        private bool _foundUSBImage;

        public bool FoundUSBImage
        {
            get
            {
                return _foundUSBImage;
            }
            set
            {
                _foundUSBImage = value;
                NotifyPropertyChanged(() => FoundUSBImage);
            }
        }
        /// <summary>
        /// Starts as Version() (0.0), so any parsed image version above 0.0 compares greater.
        /// </summary>
        private Version _bestUSBVersion = new Version();

        public Version BestUSBVersion
        {
            get
            {
                return _bestUSBVersion;
            }
            set
            {
                _bestUSBVersion = value;
                NotifyPropertyChanged(() => BestUSBVersion);
            }
        }
        /// <summary>
        /// Each read builds a new DelegateCommand whose can-execute callback always returns true.
        /// </summary>
        public ICommand LookForUpdatesCommand => new DelegateCommand(o => OnLookForUpdates(), o => true);
        public ICommand CancelCommand => new DelegateCommand(o => OnCancel(), o => true);
        public ICommand CopyUSBImagesCommand => new DelegateCommand(o => CopyUSBImages(), o => true);
        /// <summary>
        /// Holds at most one path, the highest-version image from the last scan.
        /// UpdateUSBDriveStatus replaces the list at the start of each scan rather than clearing
        /// it.
        /// </summary>
        private List<string> _usbImagesFound = new List<string>();
        /// <summary>
        /// Supplied by the window: true means an image is ready, false means cancel or failure.
        /// </summary>
        private Action<bool> _closeAction;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the drive scan runs off
        /// the UI thread. The field is null after StopTicker.
        /// </summary>
        private Timer _tickTimer;
        /// <summary>
        /// Each entry pairs the latest DownloadInfo snapshot with the Downloader that produces it;
        /// progress, completion and StopDownload all walk this list.
        /// </summary>
        List<ClassTuple<DownloadInfo, Downloader>> _downloaders = new List<ClassTuple<DownloadInfo, Downloader>>();
        /// <summary>
        /// Serialises UpdateUSBDriveStatus with CopyUSBImages, so _usbImagesFound is not rebuilt
        /// while it is being copied.
        /// </summary>
        object copyLock = new object();

        public SimPadMissingImageViewmodel(Action<bool> closeAction, bool usbCheckOnly, bool isPlusPlatform, SimPadPlatformType platform)
        {
            this.platform = platform;
            _isPlusPlatform = isPlusPlatform;
            // Assigned through the property, so the binding on NotUSBCheckOnly updates too.
            USBCheckOnly = usbCheckOnly;
            _closeAction = closeAction;

            // USB-only mode skips the web lookup and sets IsDownloadFailed, which is what makes
            // OnTick start scanning drives.
            if (usbCheckOnly)
            {
                IsDownloading = false;
                IsDownloadFailed = true;
            }
            else
            {
                // The lookup is queued on the thread pool before the timer exists, so the
                // constructor returns without waiting for the network.
                OnLookForUpdates();
            }
            // The timer runs in both modes; while a download is in progress it ticks without
            // scanning.
            _tickTimer = new Timer(1000);
            _tickTimer.Elapsed += OnTick;
            _tickTimer.Start();
        }

        private void OnCancel()
        {
            // Closes and forgets the downloaders, then marks the attempt failed before closing the
            // dialog with false.
            StopDownload();
            IsDownloadFailed = true;
            IsDownloading = false;
            _closeAction(false);
        }

        public void StopTicker()
        {
            // A second call finds the field null and only reassigns null.
            if (_tickTimer != null)
            {
                _tickTimer.Stop();
            }
            _tickTimer = null;
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Drives are scanned only while IsDownloadFailed is set: in USB-only mode, after an
            // error, or after cancel.
            if (IsDownloadFailed)
            {
                // Look for missing images
                UpdateUSBDriveStatus();
            }
        }

        private void OnLookForUpdates()
        {
            //reset
            IsDownloadFailed = false;
            IsDownloading = true;
            DownloadProgressMB = 0;
            // Earlier downloaders are closed and cleared first, so a retry starts from an empty
            // list.
            StopDownload();
            ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
            {
                try
                {
                    Log.Info("Check for available updates");
                    Log.Info($"Platform {this.platform}");
                    // The group string selects the JSON entry and later names the target file and
                    // the cleanup patterns, so every one of these must see the same value.
                    string group = Constants.GetPlatformGroup(this.platform);
                    AvailableUpdate dwnData = GetAvailableDownloadVersion(group);
                    // A null result means no entry matched; the flags then stay as set above.
                    if (dwnData != null)
                    {
                        SimPadUpdateData data = dwnData.UpdateData;
                        _downloadSize = dwnData.Size;
                        // Builds the temp path the same way GetAvailableDownloadVersion builds
                        // TargetFilename.
                        string target = GetTargetFile("SimPadLinkBox_" + data.simpadtype, data.url, data.version);
                        Downloader dwn = new Downloader();
                        dwn.DownloadComplete += Downloader_DownloadComplete;
                        dwn.DownloadError += Downloader_DownloadError;
                        dwn.ProgressChanged += Downloader_ProgressChanged;
                        // Version.Parse throws on a version string it cannot read, which lands in
                        // the catch below. A dashed version has already been normalised, so
                        // "2.5-13" arrives here as "2.5.13".
                        DownloadInfo info = dwn.GetDownloadInfo(new Uri(data.url), target, Version.Parse(data.version));
                        lock (_downloaders)
                        {
                            _downloaders.Add(new ClassTuple<DownloadInfo, Downloader>(info, dwn));
                            // Starts every downloader in the list. After StopDownload above, the
                            // list normally holds only the entry just added.
                            foreach (ClassTuple<DownloadInfo, Downloader> kvp in _downloaders)
                            {
                                DownloadInfo dwt = kvp.Item1;
                                kvp.Item2.Download(new Uri(dwt.url), dwt.target, Version.Parse(dwt.version));
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any failure here, whether network, JSON, HEAD request or version parsing,
                    // sets the failed state so OnTick starts scanning drives.
                    Log.Error(ex, "Error while looking for SimPad linkbox updates");
                    IsDownloading = false;
                    IsDownloadFailed = true;
                }
            }));
        }


        /// <summary>
        /// If the installation reports a beta folder, the URL helper is asked for the beta location
        /// with that folder; otherwise it is asked for the normal location.
        /// </summary>
        static private string GetUpdateURL()
        {
            string betaFolder = InstallationManager.Instance.GetBetaOrNull(InstallationEnum.ObbeNor);
            AutoUpdateLocationEnum location = AutoUpdateLocationEnum.NORMAL;
            if (!string.IsNullOrEmpty(betaFolder))
            {
                Log.Info($"Detected beta installation: {betaFolder}");
                location = AutoUpdateLocationEnum.BETA;
            }
            string url = AutoUpdateURLHelper.GetURL(UPDATES_URL, location, betaFolder);
            Log.Info($"Checking .spu updates on {url}");
            return url;
        }

        /// <summary>
        /// Downloads the updates JSON synchronously, deserialises it and returns the first entry
        /// whose simpadtype equals typeGroup exactly (case-sensitive), or null if none matches. It
        /// also sends a HEAD request for the size, so it blocks on two network calls. Network or
        /// HTTP errors propagate to the caller.
        /// </summary>
        public static AvailableUpdate GetAvailableDownloadVersion(string typeGroup)
        {
            Log.Info($"GetAvailableDownloadVersion");
            string updateURL = GetUpdateURL();
            string json;
            using (WebClient wc = new WebClient())
            {
                json = wc.DownloadString(updateURL);
            }
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(SimPadUpdatesData));
            SimPadUpdatesData data;
            using (MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                data = js.ReadObject(mem) as SimPadUpdatesData;
            }
            // If the JSON lacks an updates array or does not deserialise to SimPadUpdatesData,
            // this loop throws NullReferenceException.
            foreach (SimPadUpdateData info in data.updates)
            {
                if (typeGroup != info.simpadtype)
                {
                    continue;
                }
                AvailableUpdate available = new AvailableUpdate();
                // Normalises a dashed version. If the text after the first dash is an integer,
                // every dash becomes a dot, so "2.5-13" becomes "2.5.13". Otherwise everything
                // from the dash on is dropped, so "2.5-beta" becomes "2.5". The entry is changed
                // in place, so the returned UpdateData carries the normalised version.
                if (info.version.Contains("-"))
                {
                    string version = info.version.Substring(info.version.IndexOf("-") + 1);
                    int dummy = 0;
                    if (Int32.TryParse(version, out dummy))
                    {
                        info.version = info.version.Replace("-", ".");
                    }
                    else
                    {
                        info.version = info.version.Substring(0, info.version.IndexOf("-"));
                    }
                }

                available.UpdateData = info;

                // The HEAD request fetches only headers. A missing or non-numeric Content-Length
                // leaves Size at 0, and an HTTP error status makes GetResponse throw.
                WebRequest webRequest = WebRequest.Create(info.url);
                webRequest.Method = "HEAD";
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    long fileSize;
                    if (long.TryParse(webResponse.Headers.Get("Content-Length"), out fileSize))
                    {
                        available.Size = fileSize;
                    }
                }

                string target = GetTargetFile("SimPadLinkBox_" + info.simpadtype, info.url, info.version);
                available.TargetFilename = target;

                return available;
            }
            return null;
        }

        public class AvailableUpdate
        {
            public string TargetFilename;
            public SimPadUpdateData UpdateData;
            public long Size;
        }
        /// <summary>
        /// Builds "&lt;title&gt;_&lt;version&gt;&lt;extension of url&gt;" in the Updater folder
        /// under the user's temp path. For title "SimPadLinkBox_X", url ".../image.spu?a=1" and
        /// version "1.2.3", the extension comes out as ".spu?a=1", and the query cut below leaves
        /// "SimPadLinkBox_X_1.2.3.spu".
        /// </summary>
        private static string GetTargetFile(string title, string url, string version)
        {
            string folder = Path.Combine(Path.GetTempPath(), "Zalrevel Medical", "Updater");
            // The folder is created before the null check, so it exists even when null is
            // returned.
            Directory.CreateDirectory(folder);

            if (url == null)
            {
                return null;
            }
            if (url.ToLower().StartsWith("cmd://"))
            {
                url = "";
            }
            string target = title + "_" + version + Path.GetExtension(url);
            if (target.Contains("?"))
            {
                target = target.Substring(0, target.IndexOf("?"));
            }
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            target = Path.Combine(folder, target);
            
            return target;
        }

        /// <summary>
        /// Ignores received and total and recomputes progress from each downloader's partial info
        /// on disk. It sums the positions of entries whose target was found and stores the
        /// refreshed info back into the list. Dispatcher.CurrentDispatcher belongs to the calling
        /// thread, so Invoke runs the work on the thread that raised the event. Every exception is
        /// swallowed, so a progress failure never interrupts the download.
        /// </summary>
        private void Downloader_ProgressChanged(long received, long total)
        {
            try
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    try
                    {
                        lock (_downloaders)
                        {
                            DownloadSizeMB = (int)(_downloadSize / 1024);
                            long position = 0;
                            foreach (ClassTuple<DownloadInfo, Downloader> kvp in _downloaders)
                            {
                                DownloadInfo info = kvp.Item2.LoadPartialInfo(kvp.Item1.target);
                                // When the loaded info has no target, the entry keeps its previous
                                // snapshot and adds nothing to the sum.
                                if (info.target != null)
                                {
                                    position += info.position;
                                    kvp.Item1 = info;
                                }
                            }

                            DownloadProgressMB = (int)(position / 1024);
                        }
                    }
                    catch { }
                });
            }
            catch {            }
        }

        /// <summary>
        /// An error from any downloader stops all of them and switches to the failed state, so
        /// drive scanning begins.
        /// </summary>
        private void Downloader_DownloadError(string message)
        {
            StopDownload();
            IsDownloading = false;
            IsDownloadFailed = true;
            Log.Error(message);
        }

        /// <summary>
        /// Marks the finished entry complete by matching its target path, then copies only if every
        /// entry has position at least size. If sender is not a DownloadInfo, dwInfo is null, and
        /// the resulting exception is logged below as a failed install.
        /// </summary>
        private void Downloader_DownloadComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                DownloadInfo dwInfo = sender as DownloadInfo;

                // Look for finished downloaders
                bool allComplete = true;
                lock (_downloaders)
                {
                    foreach (ClassTuple<DownloadInfo, Downloader> kvp in _downloaders)
                    {
                        if (kvp.Item1.target == dwInfo.target)
                        {
                            // Forces position to size, so the check below counts this entry as
                            // done even if the last progress snapshot lagged behind.
                            kvp.Item1.position = kvp.Item1.size;
                        }
                    }
                    foreach (ClassTuple<DownloadInfo, Downloader> kvp in _downloaders)
                    {
                        if (kvp.Item1.position < kvp.Item1.size)
                        {
                            allComplete = false;
                            break;
                        }
                    }
                }
                // We only continue when all downloads are ready
                if (allComplete)
                {
                    // Files go into the shared Updates folder under common application data and
                    // keep their temp file name, for example SimPadLinkBox_<group>_<version>.spu.
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "SFNW", "Updates");
                    Directory.CreateDirectory(path);
                    List<string> copiedFiles = new List<string>();
                    foreach (ClassTuple<DownloadInfo, Downloader> dwt in _downloaders)
                    {
                        string target = Path.Combine(path, Path.GetFileName(dwt.Item1.target));
                        copiedFiles.Add(target);

                        Log.Info("Copying downloaded file to " + target);
                        // AllDialogs shows the shell progress and overwrite dialogs. A user cancel
                        // throws OperationCanceledException, which the catch below turns into a
                        // failed state.
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(dwt.Item1.target, target, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                    }

                    // Cleanup 
                    CleanupImageFolder(path, copiedFiles);

                    // Flags are cleared before the callback because the dialog closes with true
                    // straight after.
                    IsDownloading = false;
                    IsDownloadFailed = false;
                    _closeAction(true);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Error(ex, "Error installing files");
                IsDownloading = false;
                IsDownloadFailed = true;
            }
        }
        /// <summary>
        /// Deletes every file in the folder whose name matches *_&lt;group&gt;.* or
        /// *_&lt;group&gt;_*.* and is not in copiedFiles, comparing full paths case-insensitively.
        /// A name matching both patterns is listed twice, but File.Delete on an already removed
        /// file does not throw.
        /// </summary>
        private void CleanupImageFolder(string folder, IEnumerable<string> copiedFiles)
        {
            Log.Info("Clean up downloaded files");
            // Cleanup old files
            List<string> currentFiles = Directory.GetFiles(folder, "*_" + Constants.GetPlatformGroup(this.platform) + ".*").ToList();
            currentFiles.AddRange(Directory.GetFiles(folder, "*_" + Constants.GetPlatformGroup(this.platform) + "_*.*"));
            foreach (string sf in currentFiles)
            {
                if (!copiedFiles.Contains(sf, StringComparer.InvariantCultureIgnoreCase))
                {
                    Log.Info("Delete " + sf);
                    File.Delete(sf);
                }
            }
        }
        /// <summary>
        /// Closes every downloader and empties the list. Cancel, download errors, a new lookup and
        /// window closing all call it.
        /// </summary>
        public void StopDownload()
        {
            lock (_downloaders)
            {
                if (_downloaders != null && _downloaders.Count > 0)
                {
                    foreach (ClassTuple<DownloadInfo, Downloader> ds in _downloaders)
                    {
                        ds.Item2.Close();
                    }
                    _downloaders.Clear();
                }
            }
        }

        /// <summary>
        /// Scans every ready removable drive for files with the platform's update extension and
        /// keeps those whose name-derived group matches the platform. Of these it remembers only
        /// the highest version. FoundUSBImage becomes true for any matching file, even when none
        /// has a version above 0.0. Errors are logged and the previous results are kept.
        /// </summary>
        public void UpdateUSBDriveStatus()
        {
            try
            {
                lock (copyLock)
                {
                    Version bestImage = new Version();
                    _usbImagesFound = new List<string>();
                    // Override with newer versions
                    bool foundUSB = false;
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    string fileExt = "*" + Constants.GetUpdateFileExtension(this.platform);

                    foreach (DriveInfo d in allDrives)
                    {
                        // Fixed disks, network drives and drives that are not ready are skipped.
                        if (!d.IsReady || d.DriveType != DriveType.Removable)
                        {
                            continue;
                        }

                        FileInfo[] fis;
                        try
                        {
                            // If the recursive search throws, for example on an inaccessible
                            // subfolder, the fallback searches the root folder only.
                            fis = d.RootDirectory.GetFiles(fileExt, SearchOption.AllDirectories);
                        }
                        catch //NAS drives needs fallback
                        {
                            fis = d.RootDirectory.GetFiles(fileExt, SearchOption.TopDirectoryOnly);
                        }

                        foreach (FileInfo fi in fis)
                        {
                            if (ExtractGroupTypeFromFile(fi.FullName) != Constants.GetPlatformGroup(this.platform))
                            {
                                continue;
                            }
                            foundUSB = true;
                            Version check = SpuFileHelper.ExtractSPUVersion(fi.FullName);
                            // The comparison is strict, so when two files share the best version
                            // the first one found is kept.
                            if (check > bestImage)
                            {
                                bestImage = check;
                                _usbImagesFound.Clear();
                                _usbImagesFound.Add(fi.FullName);
                            }
                        }
                    }
                    // Both results are published once, at the end of the scan, and this runs on
                    // the timer thread.
                    FoundUSBImage = foundUSB;
                    BestUSBVersion = bestImage;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error looking for USB drives");
            }
        }

        /// <summary>
        /// Returns the run of letters and digits after the first underscore in the file name, so
        /// "SimPadLinkBox_ABC_1.2.spu" gives "ABC". Names without an underscore fall back on the
        /// file itself: the classic Link Box extension maps to that group, an index containing
        /// ".raucb" maps to the PT_LINKBOX_PLUS2 group, and anything else maps to PT_LINKBOX_PLUS.
        /// </summary>
        private string ExtractGroupTypeFromFile(string file)
        {
            Regex reg = new Regex("_([A-Za-z0-9]*)", RegexOptions.None, TimeSpan.FromSeconds(1));
            var matchGroup = reg.Match(Path.GetFileName(file));
            if (matchGroup.Success)
            {
                return matchGroup.Groups[1].Value;
            }
            else
            {

                if (Path.GetExtension(file).Equals(Constants.GetUpdateFileExtension(SimPadPlatformType.PT_LINKBOX), StringComparison.InvariantCultureIgnoreCase))
                {
                    return Constants.GetPlatformGroup(SimPadPlatformType.PT_LINKBOX);
                }

                var fileIndex = SpuFileHelper.ExtractSPUFileIndex(file);
                // this was EP update without _imx.8 / _imx.6 appended
                if (fileIndex?.IndexOf(".raucb", StringComparison.InvariantCultureIgnoreCase) > 0)
                {
                    return Constants.GetPlatformGroup(SimPadPlatformType.PT_LINKBOX_PLUS2);
                }
                // this was Training Center update without _imx.8 / _imx.6 appended
                return Constants.GetPlatformGroup(SimPadPlatformType.PT_LINKBOX_PLUS);
            }
        }

        /// <summary>
        /// Copies updates from the USB drive into the forced folder and starts updating of manikin
        /// </summary>
        protected void CopyUSBImages()
        {
            try
            {
                // The ticker is stopped first, so no further scans run and _usbImagesFound stays
                // as it is during the copy.
                this.StopTicker();
                lock (copyLock)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    foreach (string usbImage in _usbImagesFound)
                    {
                        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "SFNW", "Updates");
                        Directory.CreateDirectory(path);
                        string extension = Path.GetExtension(usbImage);

                        Version check = SpuFileHelper.ExtractSPUVersion(usbImage);
                        string type = this.ExtractGroupTypeFromFile(usbImage);

                        // Renames to "SimPadLinkBox_<group>_<version><ext>", matching the download
                        // naming, so the cleanup pattern *_<group>_*.* also covers USB copies. If
                        // no version can be read, check is null and the version part is empty.
                        string target = Path.Combine(path, $"SimPadLinkBox_{type}_{check?.ToString()}{extension}");
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(usbImage, target, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);

                        // Cleanup 
                        this.CleanupImageFolder(path, new[] { target });

                        // The list holds at most one path, so this loop runs at most once. If the
                        // list is empty, ForcedUpgradeFile keeps its value and the dialog still
                        // closes with true.
                        ForcedUpgradeFile = target;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error copying USB images");
                // On failure the cursor is reset and the dialog closes with false; the ticker
                // stays stopped.
                Mouse.OverrideCursor = null;
                _closeAction(false);
                return;
            }
            Mouse.OverrideCursor = null;
            _closeAction(true);
        }
    }

    /// <summary>
    /// DataContractJsonSerializer fills the public fields by name, so field names must match the
    /// JSON keys exactly.
    /// </summary>
    public class SimPadUpdatesData
    {
        public List<SimPadUpdateData> updates = null;
    }

    public class SimPadUpdateData
    {
        /// <summary>
        /// Compared exactly with the platform group string. GetAvailableDownloadVersion rewrites
        /// version in place.
        /// </summary>
        public string simpadtype;
        public string version;
        public string info;
        public string url;
        public string md5;
    }
    /// <summary>
    /// A mutable pair whose fields can be reassigned, which lets Downloader_ProgressChanged replace
    /// Item1 in place.
    /// </summary>
    public class ClassTuple<T1, T2>
    {
        public ClassTuple(T1 t1, T2 t2)
        {
            Item1 = t1;
            Item2 = t2;
        }

        public T1 Item1;
        public T2 Item2;
    }
}
