/*
 * Shared helpers for settings, enum descriptions, file reading, process control and message boxes
 * that can be called from any thread. The process helpers serve the startup checks: IsRunning
 * finds processes by exact name, and IsAlreadyRunning finds other processes sharing the current
 * process's name. KillProcesses ends processes by id and waits for each one to exit. IsError is a
 * process-wide flag that the Log class sets on every error call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ObbeNor
{
	public static class Tools
	{
		public static NameValueCollection AppSettings = ConfigurationManager.AppSettings;

		private const String NewLine = "£";

		public static bool IsError { get; set; }

		public class LambdaComparer<T> : IEqualityComparer<T>
		{
			private readonly Func<T, T, bool> lambdaComparer;
			private readonly Func<T, int> lambdaHash;

			/// <summary>
			/// With the hash always 0, every item shares one bucket in hashed collections, and
			/// equality is decided by the comparison lambda alone.
			/// </summary>
			public LambdaComparer(Func<T, T, bool> lambdaComparer) :
				this(lambdaComparer, o => 0)
			{
			}

			public LambdaComparer(Func<T, T, bool> lambdaComparer, Func<T, int> lambdaHash)
			{
				if (lambdaComparer == null)
					throw new ArgumentNullException("lambdaComparer");
				if (lambdaHash == null)
					throw new ArgumentNullException("lambdaHash");

				this.lambdaComparer = lambdaComparer;
				this.lambdaHash = lambdaHash;
			}

			public bool Equals(T x, T y)
			{
				return lambdaComparer(x, y);
			}

			public int GetHashCode(T obj)
			{
				return lambdaHash(obj);
			}
		}

		public static String GetDescription(this Enum value)
		{
			FieldInfo fi = value.GetType().GetField(value.ToString());
			// No field means the value names no member, for example an undefined number. The
			// result is then the type name, an underscore and the number, such as Color_7 for an
			// enum Color holding 7.
			if(fi == null)
				return (value.GetType().Name + "_" + Convert.ChangeType(value, typeof(int)));
			
			var attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
			// Uses the DescriptionAttribute text when present, else the member name, and
			// translates either one.
			return Localization.Translate(attribute == null ? value.ToString() : attribute.Description);
		}

		public static T GetAppSettingOrDefault<T>(String settingName, T defaultValue)
		{
			object result = AppSettings[settingName];
			if (result != null)
			{
				// The setting is a string converted with Convert.ChangeType, so "30" read as int
				// gives 30, and text that cannot convert throws rather than returning the default.
				return (T)Convert.ChangeType(result, typeof(T));
			}

			return defaultValue;
		}

		public static T GetAppSetting<T>(String settingName)
		{
			object result = AppSettings[settingName];
			if (result != null)
			{
				return (T)Convert.ChangeType(result, typeof(T));
			}

			return default(T);
		}

		public static string GetRegex(String page, String pattern)
		{
			Match match = Regex.Match(page, pattern);
			// Two groups means the whole match plus one capture; only then is group 1 returned,
			// and any other count gives null.
			if (match.Groups.Count == 2)
			{
				return match.Groups[1].Value;
			}

			return null;
		}


		public static List<Enum> GetValues(Type enumType)
		{
			var values = new List<Enum>();
			// An enum's public static fields are exactly its members, so this lists every member,
			// parsed back by its name.
			var fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
			foreach (FieldInfo info in fields)
				values.Add((Enum)Enum.Parse(enumType, info.Name, true));
			return values;
		}

		public static List<T> GetValues<T>()
		{
			Type enumType = typeof(T);
			var values = new List<T>();
			var fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
			foreach (FieldInfo info in fields)
				values.Add((T)Enum.Parse(enumType, info.Name, true));
			return values;
		}

		public static bool ReadFile(String path, out Byte[] data)
		{
			data = null;
			try
			{
				var ms = new MemoryStream();
				// A missing file or any read error gives false, with data left null.
				if (!File.Exists(path))
				{
					return false;
				}
				
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					Byte[] buffer = new Byte[4096];
					int read = fs.Read(buffer, 0, buffer.Length);
					while (read > 0)
					{
						ms.Write(buffer, 0, read);
						read = fs.Read(buffer, 0, buffer.Length);
					}
				}
				data = ms.ToArray();
			}
			catch (Exception )
			{
				return false;
			}
			return true;
		}

		public static bool IsRunning(List<string> checkProcessNames, out List<Process> runningProcesses)
		{
			Process[] processes = Process.GetProcesses();
			runningProcesses = new List<Process>();
			foreach (Process process in processes)
			{
				// List.Contains compares names exactly and case-sensitively, and ProcessName
				// carries no .exe extension, so the names in the list must not either.
				if (checkProcessNames.Contains(process.ProcessName))
				{
					runningProcesses.Add(process);
				}
			}
			
			return runningProcesses.Count > 0;
		}

		public static bool IsAlreadyRunning(out List<int> pids)
		{
			pids = new List<int>();
			var current = Process.GetCurrentProcess();
			if (current == null)
			{
				Log.Info("Unable to get current process");
				return false;
			}

			Log.Info("Current process id: {0}", current.Id);
			Log.Info("Current process name: {0}", current.ProcessName);

			foreach (Process process in Process.GetProcessesByName(current.ProcessName))
			{
				Log.Info("Checking process id: {0}", process.Id);
				// The current process also matches its own name, so it is excluded by Id.
				if (current.Id != process.Id)
				{
					Log.Info("Old process is still running: {0}", process.Id);
					pids.Add(process.Id);
				}
			}
			return pids.Count > 0;
		}

		public static bool KillProcesses(List<int> pids)
		{
			bool error = false;
			foreach (int pid in pids)
			{
				Log.Info("KillProcesses: {0}", pid);
				Process process = null;
				try
				{
					process = Process.GetProcessById(pid);
				}
				catch (ArgumentException)
				{
					// The process has exited since it was listed.
				}
				if (process == null)
				{
					Log.Info("Unable to get the process to kill");
					return true;
				}
				try
				{
					process.Kill();
				}
				catch (Exception) when (process.HasExited)
				{
					// It exited between the lookup and the kill; the wait below sees that.
				}
				// Waits up to ten seconds for each process. One that does not exit makes the
				// result false, but the remaining pids are still processed.
				if (!process.WaitForExit(10 * 1000))
				{
					Log.Info("Failed to kill process {0}", process.Id);
					error = true;
				}
				else
				{
					Log.Info("Killed process: {0}", process.Id);
				}
			}
			return !error;
		}

		public static string ReplaceNewLines(String result)
		{
			if (result == null)
			{
				return "";
			}
			// \r\n is replaced first so a Windows line break becomes one marker, not two; for
			// example a\r\nb becomes a£b.
			return result.Replace("\r\n", NewLine).Replace("\n", NewLine).Replace("\r", NewLine);
		}
		
		public static MessageBoxResult ShowMessageBox(String msg, String title, MessageBoxButton buttons,MessageBoxImage icon)
		{
			if (Application.Current.Dispatcher.CheckAccess())
			{
				Window parent = null;
				if (Application.Current != null && Application.Current.MainWindow != null)
				{
					parent = Application.Current.MainWindow;
				}
				return MessageBox.Show(parent, msg, title, buttons, icon, MessageBoxResult.OK);
			}
			else
			{
				// Dispatcher.Invoke blocks until the delegate finishes, and the event set inside
				// it lets this thread read res once the box is closed.
				var trigger = new AutoResetEvent(false);
				MessageBoxResult res = MessageBoxResult.OK;
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					Window parent = null;
					if (Application.Current != null && Application.Current.MainWindow != null)
					{
						parent = Application.Current.MainWindow;
					}
					res = MessageBox.Show(parent, msg, title, buttons, icon, MessageBoxResult.OK);
					trigger.Set();
				}));
				trigger.WaitOne();
				return res;
			}
		}
	}
}
