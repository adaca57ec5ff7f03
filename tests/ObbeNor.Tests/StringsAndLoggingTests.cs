using System;
using System.IO;
using ObbeNor;
using Xunit;

namespace ObbeNor.Tests
{
	public class StringsAndLoggingTests
	{
		[Fact]
		public void TranslateLooksUpKeysAndFormatsAndKeepsUnknownText()
		{
			Assert.StartsWith("The current configuration has been successfully set on the simulator", Localization.Translate("ChangesAppliedWait"));
			Assert.Equal("You can also connect to the manikin directly by referencing its IP address (normally 10.0.0.1) in your browser or using ssh.",
				Localization.Translate("Info_YouCanAlsoConnectDirectly", "10.0.0.1"));
			Assert.Equal("No such text here", Localization.Translate("No such text here"));
		}

		[Fact]
		public void GetDescriptionTranslatesTheDescriptionAttribute()
		{
			Assert.Equal("SimNewB/Classic/ALS/SimJunior", ManikinFamilyType.VitalSim.GetDescription());
			Assert.Equal("Unknown manikin", SimPadManikinType.NOT_DEFINED.GetDescription());
		}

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
