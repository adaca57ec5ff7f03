/*
 * Fetches upgrade log files from a SimPad into a fresh local temp folder and opens that folder in
 * Explorer. Start queues the work on the application dispatcher, so it runs on the UI thread after
 * Start has returned and after IsReadyForNext is set. Download picks the remote file names by
 * platform: non-Plus devices have two files named from the serial, and Plus devices have one. A
 * name containing '*' is expanded by listing the remote folder. One SimPadUploader serves the
 * whole run, and its ServerStatus is checked after each transfer, ending the method at the first
 * error.
 */
using System;
using System.IO;
using System.Linq;

namespace ObbeNor
{
    class SimPadGetUpdateLogFileViewModel : WizardStepWithMessage
    {
        private readonly string title;
        private readonly string deviceTypeName;
        SimPadDevice device;

        #region Public Methods
        public SimPadGetUpdateLogFileViewModel(SimPadDevice _device)
        {
            device = _device;
            deviceTypeName = Tools.GetDescription(_device.Type);
            title = Localization.Translate("Get last upgrade log files from {0}", device.Name);
        }


        public override string Title => title;

        public override void Start(System.Threading.CancellationToken cancellationToken)
        {

            SetMessage(MessageEnum.Message, Localization.Translate("Getting log files from last upgrade."));
            SetMessage(MessageEnum.DetailOnly, Localization.Translate("NB! Not handling updates using USB disk."));
            SetMessage(MessageEnum.DetailOnly, Localization.Translate("When updating using USB disks/sticks, the log files are automatically stored on the USB disk/stick itself."));
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                // The GUID segment gives each run its own folder.
                string tmpDir = Path.Combine(Path.GetTempPath(), "Zalrevel Medical", "LogDownload", Guid.NewGuid().ToString());
                if (!Directory.Exists(tmpDir))
                {
                    Directory.CreateDirectory(tmpDir);
                }
                Download(tmpDir);
                // The folder opens whatever the download outcome.
                System.Diagnostics.Process.Start("explorer.exe", tmpDir);
            }));
            IsReadyForNext = true;
        }

        private void Download(string dstFolder)
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromMinutes(2);
                string host = device.DeviceAddress.ToString();

                SimPadUploader uploader = new SimPadUploader(device.Platform, host, timeout);
                uploader.StatusChanged += DownloadStatusChanged;

                // An empty serial from the device falls back to the stored one. Local names and
                // the non-Plus remote name are built from it.
                string serial = uploader.GetSerial(device.Platform);
                if (serial == "")
                {
                    serial = device.Serial;
                }

                //log files are different for different platforms
                string logFile = device.IsPlus2Platform ?
                    Constants.SimPadPlus2UpgradeLogFile :
                    device.IsPlusPlatform
                        ? Constants.SimPadPlusUpgradeLogFile : Constants.SimPadLogFilePrefix + serial;

                // Plus platforms use their own extension for the first file and others use the
                // first postfix. logFile2 is downloaded only for non-Plus devices.
                string logFile1 = logFile +
                                  (device.IsPlusPlatform ? Constants.SimPadPlusUpgradeLogFileExtension : Constants.SimPadLogFilePostfix1);
                string logFile2 = logFile + Constants.SimPadLogFilePostfix2;

                // Local names begin with the serial and a yyMMdd_HHmmss stamp, such as
                // S1_<yyMMdd>_<HHmmss>_<logFile1>.
                string dstFilename1 = serial + "_" + DateTime.Now.ToString("yyMMdd_HHmmss") + "_" + logFile1;
                string dstFilename2 = serial + "_" + DateTime.Now.ToString("yyMMdd_HHmmss") + "_" + logFile2;
                // The second name counts only for non-Plus devices, matching which files get
                // downloaded. OK keeps going and overwrites; Cancel reports the abort and returns.
                // Both names are passed to whichever format is chosen.
                if (File.Exists(dstFolder + "\\" + dstFilename1) || (!device.IsPlusPlatform && File.Exists(dstFolder + "\\" + dstFilename2)))
                {
                    if (System.Windows.Forms.MessageBox.Show(string.Format(device.IsPlusPlatform ?
                        Properties.Resources.Warning_FileExistsOverwriteOrCancelFormatPlus :
                        Properties.Resources.Warning_FileExistsOverwriteOrCancelFormat,

                        dstFilename1, dstFilename2),
                        Properties.Resources.Warning_FileExistsOverwriteOrCancelTitle,
                        System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        SetMessage(MessageEnum.Message,
                            string.Format(device.IsPlusPlatform ?
                                Properties.Resources.Message_FileExistsDownloadAbortedFormatPlus :
                                Properties.Resources.Message_FileExistsDownloadAbortedFormat,
                            dstFilename1,dstFilename2));
                        return;
                    }
                }
                SetMessage(MessageEnum.Message, Localization.Translate(Properties.Resources.InfoDownloadingOpenDetails,
                    dstFilename1));
                //plusserie log file have dynamic names
                if (logFile.Contains("*"))
                {
                    Log.Info("Found wildcard in filename, iterating file list");
                    // logFile1 takes the pattern itself, so later messages show the pattern rather
                    // than one file.
                    logFile1 = logFile;
                    string logFolder = Constants.SimPadUpgradeLogFolder(device.Platform);
                    // Each remote match is paired with a local path under its own file name,
                    // without the serial and timestamp prefix used for single files.
                    var files = uploader.ListFiles(logFolder, logFile).Select(file =>
                        new Tuple<string, string>(file, Path.Combine(dstFolder, Path.GetFileName(file))));
                    uploader.Download(device.Platform, files.ToList());
                }
                else
                {
                    // The remote path is the platform's upgrade log folder followed by the file
                    // name.
                    uploader.Download(device.Platform, Constants.SimPadUpgradeLogFolder(device.Platform) +
                                                       logFile1, dstFolder + "\\" + dstFilename1);
                }
                
                // On the wildcard path, this single check covers all listed files.
                if (uploader.ServerStatus == SimPadServerStatus.Error)
                {
                    SetMessage(MessageEnum.Message, Localization.Translate("Downloading {0} from {1} has failed. See 'Details' or program log for more information.", logFile1, deviceTypeName));
                    SetMessage(MessageEnum.DetailOnly, Localization.Translate("Note that if the {0} have never been upgraded using this program, there will not be any log files.", deviceTypeName));
                    return;
                }
                // The second file is fetched only after the first has succeeded.
                if (!device.IsPlusPlatform)
                {
                    SetMessage(MessageEnum.Message,
                        Localization.Translate(Properties.Resources.InfoDownloadingOpenDetails, dstFilename2));
                    uploader.Download(device.Platform, Constants.SimPadUpgradeLogFolder(device.Platform) +
                                                       logFile2, dstFolder + "\\" + dstFilename2);
                    if (uploader.ServerStatus == SimPadServerStatus.Error)
                    {
                        SetMessage(MessageEnum.Message,
                            Localization.Translate(
                                "Downloading {0} from {1} has failed. See 'Details' or program log for more information.",
                                logFile2, deviceTypeName));
                        SetMessage(MessageEnum.DetailOnly,
                            Localization.Translate(
                                "Note that if the {0} have never been upgraded using this program, there will not be any log files.",
                                deviceTypeName));
                        return;
                    }
                }

                // The success message names both files for non-Plus devices and one file for Plus.
                if (!device.IsPlusPlatform)
                {
                    Log.Info("The log files {0} and {1}, have been downloaded successfully to {2}", logFile1, logFile2, dstFolder);
                    SetMessage(MessageEnum.Message, Localization.Translate("The log files '{0}' and '{1}', have been downloaded successfully to '{2}'.", logFile1,logFile2,dstFolder));
                }
                else
                {
                    Log.Info("The log file {0} have been downloaded successfully to {1}", logFile1, dstFolder);
                    SetMessage(MessageEnum.Message,
                        Localization.Translate("The log file '{0}' have been downloaded successfully to '{1}'.",
                            logFile1, dstFolder));
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while copying");
                SetMessage(MessageEnum.Message, Localization.Translate("An exception occurred while copying. See 'Details' or program log file for more info."));
            }
        }

        private void DownloadStatusChanged(object sender, SimPadServerStatus status, string message)
        {
            SetMessage(MessageEnum.DetailOnly, string.Format("Download status {0}: {1}", status, (message == null ? "<null>" : message)));

        }

        #endregion
    }
}
