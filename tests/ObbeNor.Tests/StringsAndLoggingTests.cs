/*
 * Tests that Log.Error writes an [ERR] line to the log file and sets the shared Tools.IsError
 * flag, and that Tools.KillProcesses returns true for a process that has already exited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ObbeNor;
using Xunit;

namespace ObbeNor.Tests
{
	public class StringsAndLoggingTests
	{
		[Fact]
		public void LogErrorWritesToTheLogFileAndMarksTheRun()
		{
			// IsError is static, so it is cleared first to show that this call is what sets it.
			Tools.IsError = false;
			string marker = "error marker " + Guid.NewGuid();

			Log.Error("Test {0}", marker);

			Assert.True(Tools.IsError);
			Assert.Contains("[ERR] Test " + marker, ReadLog());
		}

		[Fact]
		public void KillProcessesPassesOverAProcessThatHasAlreadyExited()
		{
			int pid;
			// The true command exits at once, which leaves an id with no running process behind
			// it.
			using (var process = Process.Start("true"))
			{
				process.WaitForExit();
				pid = process.Id;
			}

			Assert.True(Tools.KillProcesses(new List<int> { pid }));
		}

		/// <summary>
		/// The program's log file as it stands, while the program still writes it.
		/// </summary>
		internal static string ReadLog()
		{
			using (var stream = new FileStream(Log.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
