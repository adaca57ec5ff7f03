/*
 * Creates a technical log file on a SimPad, copies it into a new local temp folder and opens that
 * folder in Explorer. Start hands the work to a pool thread, which runs GenerateLogFile and then
 * Download. Each of the two builds its own SimPadUploader with a two-minute timeout against the
 * device address. The remote path in fileName links them: the first call writes the log there and
 * the second fetches it. Both catch their own exceptions and turn failures into messages.
 */
using System;
using System.IO;

namespace ObbeNor
{
    class SimPadGetTechnicalLogFileViewModel : WizardStepWithMessage
    {
        private readonly string title;
        private readonly string deviceTypeName;
        private string fileName;
        SimPadDevice device;

        #region Public Methods
        public SimPadGetTechnicalLogFileViewModel(SimPadDevice _device)
        {
            device = _device;
            deviceTypeName = Tools.GetDescription(_device.Type);
            title = Localization.Translate("Get last technical log files from {0}", device.Name);
            // Remote path on the device. Generation writes it and Download fetches it, keeping
            // only its file name for the local copy.
            fileName = @"/tmp/spu-sysinfo.dat";
        }


        public override string Title => title;

        public override void Start(System.Threading.CancellationToken cancellationToken)
        {

            SetMessage(MessageEnum.Message, Localization.Translate("Getting the technical log file."));
            // The work runs on a pool thread, off the UI thread, so the step is already marked
            // ready before the download has finished.
            System.Threading.Tasks.Task.Run(new Action(() =>
            {

                // The GUID segment gives each run its own folder under the user's temp path.
                string tmpDir = Path.Combine(Path.GetTempPath(), "Zalrevel Medical", "LogDownload", Guid.NewGuid().ToString());
                if (!Directory.Exists(tmpDir))
                {
                    Directory.CreateDirectory(tmpDir);
                }
                // Download still runs after a failed generation, since GenerateLogFile returns
                // nothing.
                GenerateLogFile();
                Download(tmpDir);
                // The folder opens whatever the download outcome.
                System.Diagnostics.Process.Start("explorer.exe", tmpDir);
            }));
            IsReadyForNext = true;
        }

        private void GenerateLogFile()
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromMinutes(2);
                string host = device.DeviceAddress.ToString();

                // A new uploader used only for this call; Download creates another.
                SimPadUploader uploader = new SimPadUploader(device.Platform, host, timeout);
                SetMessage(MessageEnum.Message, "Generating logfile. Please wait...");
                uploader.GenerateLogFile(device, fileName);
                // Errors are read from ServerStatus after the call, not from an exception.
                if (uploader.ServerStatus == SimPadServerStatus.Error)
                {
                    SetMessage(MessageEnum.Error, "Generate logfile failed");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception generating log files");
                SetMessage(MessageEnum.Message, "An exception occurred trying to start can configurator. See 'Details' or program log file for more info.");
            }
        }

        private void Download(string dstFolder)
        {
            try
            {
                TimeSpan timeout = TimeSpan.FromMinutes(2);
                string host = device.DeviceAddress.ToString();

                SimPadUploader uploader = new SimPadUploader(device.Platform, host, timeout);
                // Status events from the uploader are passed on as detail-only messages.
                uploader.StatusChanged += DownloadStatusChanged;

                string serial = uploader.GetSerial(device.Platform);
                if (serial == "")
                {
                    serial = device.Serial;
                }

                // An empty serial from the device falls back to the one stored for the device.
                string dstFilename = serial + "_" + DateTime.Now.ToString("yyMMdd_HHmmss") + "_" + Path.GetFileName(fileName);

                // dstFilename has the form serial_yyMMdd_HHmmss_spu-sysinfo.dat, so serial S1
                // gives S1_<yyMMdd>_<HHmmss>_spu-sysinfo.dat. If the file exists, OK in the dialog
                // overwrites it and Cancel reports the abort and returns before downloading.
                if (File.Exists(dstFolder + "\\" + dstFilename))
                {
                    if (System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.Warning_FileExistsOverwriteOrCancelFormatPlus, dstFilename),
                        Properties.Resources.Warning_FileExistsOverwriteOrCancelTitle,
                        System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        SetMessage(MessageEnum.Message, string.Format(Properties.Resources.Message_FileExistsDownloadAbortedFormatPlus, dstFilename));
                        return;
                    }
                }
                SetMessage(MessageEnum.Message, Localization.Translate(Properties.Resources.InfoDownloadingOpenDetails, dstFilename));
                uploader.Download(device.Platform, fileName, dstFolder + "\\" + dstFilename);

                // Same status check as in generation; on error the method returns before the
                // success message.
                if (uploader.ServerStatus == SimPadServerStatus.Error)
                {
                    SetMessage(MessageEnum.Message, Localization.Translate("Downloading {0} from {1} has failed. See 'Details' or program log for more information.", dstFilename, deviceTypeName));
                    return;
                }
                Log.Info("The log file {0} have been downloaded successfully to {1}", dstFilename, dstFolder);
                SetMessage(MessageEnum.Message, Localization.Translate("The log file '{0}' have been downloaded successfully to '{1}'.", dstFilename, dstFolder));
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while copying");
                SetMessage(MessageEnum.Message, Localization.Translate("An exception occurred while copying. See 'Details' or program log file for more info."));
            }
        }

        private void DownloadStatusChanged(object sender, SimPadServerStatus status, string message)
        {
            // A null message is shown as "<null>".
            SetMessage(MessageEnum.DetailOnly, string.Format("Download status {0}: {1}", status, (message == null ? "<null>" : message)));

        }

        #endregion
    }
}
