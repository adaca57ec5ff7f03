// Replacement for the installation lookup library (UnifiedTools): the installed products of the family as
// the registry lists them, each under SOFTWARE\Zalrevel Medical\<product> with its InstallPath, Version
// and, for a beta build, Beta values.
using System.IO;
using Microsoft.Win32;

namespace UnifiedTools
{
	public class InstallationManager
	{
		public enum InstallationEnum
		{
			ObbeNor,
			Eyes,
			Simulation,
			LLEAPSimulatorUpdateClient,
		}

		private const string ProductsKey = @"SOFTWARE\Zalrevel Medical";

		public static InstallationManager Instance { get; } = new InstallationManager();

		/// <summary>
		/// A product that is not installed gives an installation whose values are all null.
		/// </summary>
		public Installation GetInstallation(InstallationEnum installation)
		{
			return new Installation(Path.Combine(ProductsKey, installation.ToString()));
		}

		/// <summary>
		/// The update folder that a beta build of the product is registered with, or null for a release build.
		/// </summary>
		public string GetBetaOrNull(InstallationEnum installation)
		{
			return GetInstallation(installation).GetProductRegistryEntry("", "Beta");
		}

		public class Installation
		{
			private readonly string _key;

			internal Installation(string key)
			{
				_key = key;
			}

			public string InstallPath => GetProductRegistryEntry("", "InstallPath");

			public string Version => GetProductRegistryEntry("", "Version");

			/// <summary>
			/// The named value of the product's key or of one below it (subPath), or null where either is missing.
			/// </summary>
			public string GetProductRegistryEntry(string subPath, string name)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Path.Combine(_key, subPath), false))
				{
					return key?.GetValue(name) as string;
				}
			}
		}
	}
}
