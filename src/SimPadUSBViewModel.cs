/*
 * A wizard step for a SimPad attached as a USB drive, plus two static helpers that run without an
 * instance. HasSimPadAttached lists ready, removable volumes labelled SimPad.
 * InstallerSimPadVersion picks the highest-versioned local upgrade file for a platform. The step
 * keeps the drive path it was built with, and when started it only reports that USB upgrading is
 * disabled and marks itself ready for the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObbeNor
{
    class SimPadUSBViewModel : WizardStepWithMessage
    {
        public override string Title
        {
            get { return Localization.Translate("Updating SimPad over USB"); }
        }

        /// <summary>
        /// Drive path of the detected SimPad; it is used only to fill the message shown by Start.
        /// </summary>
        private string drive;

        public SimPadUSBViewModel(string drive)
        {
            this.drive = drive;
        }


        /// <summary>
        /// Collects candidates from two patterns, "*_&lt;group&gt;.*" and "*_&lt;group&gt;_*.*",
        /// and keeps the file with the highest extracted version. A file matching both patterns is
        /// simply compared twice. If the folder is missing or any version extraction throws, the
        /// catch logs the error and returns false, leaving both outputs null.
        /// </summary>
        public static bool InstallerSimPadVersion(SimPadPlatformType platformType, out Version version, out string upgradeFile)
        {
            version = null;
            upgradeFile = null;
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          "Zalrevel Medical", "SFNW", "Updates");
                List<string> upgradeFiles = Directory.GetFiles(folder, "*_" + Constants.GetPlatformGroup(platformType) + ".*").ToList();
                upgradeFiles.AddRange(Directory.GetFiles(folder, "*_" + Constants.GetPlatformGroup(platformType) + "_" + "*.*"));

                foreach (var f in upgradeFiles)
                {
                    Version v = SpuFileHelper.ExtractSPUVersion(f);

                    // Strict greater-than, so when two files share the highest version the one
                    // enumerated first wins.
                    if (version == null || v > version)
                    {
                        version = v;
                        upgradeFile = f;
                    }
                }

                // Returns false when no file matched and also when the chosen file vanished
                // between listing and this check.
                if (version == null || !File.Exists(upgradeFile))
                {
                    Log.Error("Unable to find simpad upgrade file");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to find simpad upgrade version number");
                return false;
            }
        }


        /// <summary>
        /// Copies nothing: it only shows the message and enables Next, so the wizard can continue
        /// straight away.
        /// </summary>
        public override void Start(CancellationToken token)
        {
            SetMessage(MessageEnum.Message, Localization.Translate("SimPad drive located at {0}. SimPad upgrade over USB has been disabled.", drive));
            IsReadyForNext = true;
        }

        public static bool HasSimPadAttached(out List<DriveInfo> simpadDrives)
        {
            simpadDrives = new List<DriveInfo>();
            try
            {
                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    // IsReady is tested first because reading VolumeLabel on a drive that is not
                    // ready throws.
                    if (drive.IsReady && drive.DriveType == DriveType.Removable && drive.VolumeLabel == "SimPad")
                    {
                        simpadDrives.Add(drive);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception during enumeration is swallowed, so the result reflects only the
            // drives added before the failure.
            return simpadDrives.Count > 0;
        }
    }
}
