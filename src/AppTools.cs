/*
 * Static helpers for the program as a whole. They read its version from the local-machine registry
 * and its display name from resources, and build the localized about-box caption. They also check
 * for administrator rights, restart the program with elevation and cache the folder of the running
 * assembly. RestartElevated builds on IsElevated and RunElevated and hands the work to the WPF
 * dispatcher.
 */
using Lleap.Common.Abstractions;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows;

namespace ObbeNor
{
    static class AppTools
    {
        private static string programPath;


        public static string ProgramVersion
        {
            get
            {
                string result = "0.0.0.0";
                try
                {
                    using (var key = RegistryAccessor.LocalMachine.OpenSubKey(@"SOFTWARE\Zalrevel Medical\ObbeNor", false))
                    {
                        result = key.GetValue("Version", null) as string;
                    }
                }
                catch { }

                return result;
            }
        }

        public static string ProgramName
        {
            get
            {
                return Properties.Resources.AppTitle;
            }
        }

        public static string AboutText
        {
            get { return Localization.Translate("About {0}", ProgramName); }
        }

        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role;
        /// under UAC that holds only for an elevated process.
        /// </summary>
        public static bool IsElevated()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Restart the program in elevated mode (as administrator).
        /// </summary>
        public static void RestartElevated()
        {
            if (!IsElevated())
            {
                // Queued with BeginInvoke, so the call returns at once, and nothing is queued when
                // already elevated. The main window is closed first and the elevated copy is
                // started afterwards.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                {
                    // Launch itself as administrator
                    string location = Assembly.GetExecutingAssembly().Location;

                    // Start new Elevated UI, and shut down current UI
                    if (Application.Current != null && Application.Current.MainWindow != null)
                    {
                        Application.Current.MainWindow.Close();
                    }
                    RunElevated(location);
                }));
            }
        }

        /// <summary>
        /// Starts the file through the shell with the "runas" verb, which prompts for elevation.
        /// Returns true once the process starts and false when the start raises a Win32Exception.
        /// </summary>
        private static bool RunElevated(string fileName)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            // The following properties run the new process as administrator
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;

            // Start the new process
            try
            {
                Process.Start(processInfo);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Do nothing. Probably the user canceled the UAC window
            }

            return false;
        }

        public static string ProgramPath
        {
            get
            {
                // Computed on first use from the executing assembly's location and kept in the
                // static field from then on.
                if (programPath == null)
                {
                    programPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                return programPath;
            }
        }

    }
}
