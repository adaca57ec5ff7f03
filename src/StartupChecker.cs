/*
 * Decides at startup whether the application may run. It can first force-close
 * InstructorApplication, then refuses to start while any listed conflicting program runs, and
 * finally offers to kill other instances of itself. It returns false when the start should stop
 * and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using ObbeNor.Properties;

namespace ObbeNor
{
	internal static class StartupChecker
	{
		internal static bool StartupCheck(MainWindow window)
		{
			// A plain substring test on the whole command line, so the switch is found anywhere in
			// it.
			if (Environment.CommandLine.Contains("/closeLLEAP"))
			{
				try
				{
					// Close the LLEAP application if its running
					foreach (Process proc in Process.GetProcessesByName("InstructorApplication"))
					{
						proc.Kill();
					}

					// Wait for the application to close
					for (int i = 0; i < 10; i++)
					{
						if(Process.GetProcessesByName("InstructorApplication").Length != 0)
							Thread.Sleep(1000);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error closing down LLEAP");
				}
			}
			
			if (Tools.IsRunning(new List<String>{ "ManikinUpdateClient", "SimBMUpdate", "ZalrevelNetConf", "PatientMonitorApplication", "InstructorApplication"}, out var processes))
			{
				// Reading MainModule of another process can throw, for example without enough
				// access rights; the process name is shown then.
				var names = string.Join("\n", processes.ConvertAll<String>(p =>
				{
					try { return FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription; }
					catch (Exception) { return p.ProcessName; }
				}));

				string msg;
				// Picks the plural or singular message text; names holds one display name per
				// line.
				if (processes.Count > 1)
					msg = Localization.Translate(Resources.WarningCannotStartFormat, AppTools.ProgramName, names);
				else
					msg = Localization.Translate(Resources.WarningCannotStartFormatSingle, AppTools.ProgramName, names);

				MessageBox.Show(window, msg, AppTools.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			if (Tools.IsAlreadyRunning(out var pids))
			{
				var res = MessageBox.Show(window, AppTools.ProgramName + Localization.Translate(Resources.WarningAlreadyRunning),
					AppTools.ProgramName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
				if (res == MessageBoxResult.OK)
				{
					// Try to kill all programs
					while (Tools.IsAlreadyRunning(out pids))
					{
						// Runs once per round of the loop, which repeats until no other instance
						// is listed; each round kills whatever pids the latest check found.
						Tools.KillProcesses(pids);
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}

	}
}
