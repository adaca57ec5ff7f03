using System;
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
			Tools.IsError = false;
			string marker = "error marker " + Guid.NewGuid();

			Log.Error("Test {0}", marker);

			Assert.True(Tools.IsError);
			using (var stream = new FileStream(Log.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
			{
				string text = reader.ReadToEnd();
				Assert.Contains("[ERR] Test " + marker, text);
			}
		}
	}
}
