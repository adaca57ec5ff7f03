using System.IO;
using System.Reflection;

namespace ObbeNor
{
    public static partial class Constants
    {
        /// <summary>
        /// Gets the update file extension for the platform.
        /// </summary>
        /// <value>
        /// The update file extension.
        /// </value>
        public static string GetUpdateFileExtension(SimPadPlatformType platform)
        {
            if (platform == SimPadPlatformType.PT_SIMPAD || platform == SimPadPlatformType.PT_LINKBOX)
            {
                return ".vs2";
            }
            else
            {
                return ".spu";
            }
        }

        /// <summary>
        /// Any platform not listed, including an invalid value, maps to "plus2".
        /// </summary>
        public static string GetPlatformGroup(SimPadPlatformType platform)
        {
            switch (platform)
            {
                case SimPadPlatformType.PT_SIMPAD:
                case SimPadPlatformType.PT_LINKBOX:
                    return "classic";

                case SimPadPlatformType.PT_SIMPAD_PLUS:
                case SimPadPlatformType.PT_LINKBOX_PLUS:
                case SimPadPlatformType.PT_CAN_CPU_MODULE:
                    return "plus";

                case SimPadPlatformType.PT_CAN_CPU_MODULE2:
                default:    //VSRESF-532 - always returns plus2 if verb is invalid
                    return "plus2";
            }
        }

        /// <summary>
        /// Classic devices upgrade from "/data/"; all others from the simpad home folder.
        /// </summary>
        public static string SimPadUpgradeFolder(SimPadPlatformType platform)
        {
            if (platform == SimPadPlatformType.PT_SIMPAD || platform == SimPadPlatformType.PT_LINKBOX)
            {
                return "/data/";
            }
            else
            {
                return "/home/simpad/";
            }
        }

        /// <summary>
        /// Gets SimPad upgrade log folder on remote machine.
        /// </summary>
        /// <value>
        /// The SimPad log folder.
        /// </value>
        public static string SimPadUpgradeLogFolder(SimPadPlatformType platform)
        {
            if (platform == SimPadPlatformType.PT_SIMPAD || platform == SimPadPlatformType.PT_LINKBOX)
            {
                return "/data/";
            }
            else
            {
                return "/opt/simpad/var/log/";
            }
        }

        /// <summary>
        /// Classic devices rely on "vs2" being on the remote PATH; the others use the full path.
        /// </summary>
        public static string SimPadInstallerCommand(SimPadPlatformType platform)
        {
            if (platform == SimPadPlatformType.PT_SIMPAD || platform == SimPadPlatformType.PT_LINKBOX)
            {
                return "vs2";
            }
            else
            {
                return "/opt/simpad/bin/vs2";
            }
        }

        /// <summary>
        /// Gets the SimPad log file prefix.
        /// </summary>
        /// <value>
        /// The SimPad log file prefix.
        /// </value>
        public static string SimPadLogFilePrefix
        {
            get { return "SimPad_Update_"; }
        }

        /// <summary>
        /// Gets the SimPad log name in folder.
        /// </summary>
        /// <value>
        /// The SimPad log name in folder.
        /// </value>
        public static string SimPadLogFilePostfix1
        {
            get { return ".dat"; }
        }

        /// <summary>
        /// Gets the sim pad plus log file.
        /// </summary>
        /// <value>
        /// The sim pad plus log file.
        /// </value>
        public static string SimPadPlusLogFile
        {
            get { return "spu-sysinfo"; }
        }
        public static string SimPadPlusUpgradeLogFile
        {
            get { return "spu-upgrade-stage3"; }
        }

        public static string SimPadPlus2UpgradeLogFile
        {
            // Used as a file search pattern, so it matches names with ".log" anywhere, such as
            // rotated "x.log.1".
            get { return "*.log*"; }  // note: asterisks at both ends are required
        }

        public static string SimPadPlusUpgradeLogFileExtension
        {
            get { return ".log"; }
        }

        public static string SimPadLogFilePostfix2
        {
            get { return ".log"; }
        }

        /// <summary>
        /// Gets the sim pad script.
        /// </summary>
        /// <value>
        /// The sim pad script.
        /// </value>
        public static string SimPadScriptSource
        {
            // Built from the assembly folder, so the script must be deployed beside the
            // executable.
            get { return ExecutingAssemblyPath + Path.DirectorySeparatorChar + scriptName; }
        }

        public static string SimPadScriptDestination
        {
            get { return "/home/vitalsim2/fix-dataperm.sh"; }
        }

        private static string scriptName = "fix-dataperm.sh";

        private static string executingAssemblyPath;
        /// <summary>
        /// Computed once and cached, like AppTools.ProgramPath.
        /// </summary>
        public static string ExecutingAssemblyPath
        {
            get
            {
                if (executingAssemblyPath == null)
                {
                    executingAssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                }

                return executingAssemblyPath;
            }
        }


        public const string InstallationProgramName = "ObbeNor";

        public const string DOWNLOADED_SPU_PREFIX_PLUS = "simpad-system";
        //D-1561 SPU images changed in token plus 2
        public const string DOWNLOADED_SPU_PREFIX_PLUS2 = "simpad2-system";
        //the control unit reports this update version when no ShockLink update is available
        public const string FirmwareUpdateSkipVersion = "ffffffff";
    }
}
