// Replacement for the shared configuration library (Lleap.Common.Configs): typed settings read from the
// app settings, with plain defaults.
using System;
using System.Configuration;
using System.IO;
using Lleap.Common.Configs.SharedConfigurations;

namespace Lleap.Common.Configs.SharedConfigurations
{
	public interface ITimeouts
	{
		int WebRequestTimeoutMs { get; }
	}
}

namespace Lleap.Common.Configs
{
	public interface IBaseFolders
	{
		string LogFolder { get; }
	}

	public class ConfigStore
	{
		private readonly Action<string> _report;

		public ConfigStore() : this(null)
		{
		}

		/// <summary>
		/// The action, where given, is told each value that is read and where it came from.
		/// </summary>
		public ConfigStore(Action<string> report)
		{
			_report = report;
		}

		public T Build<T>() where T : class
		{
			object built;
			if (typeof(T) == typeof(IBaseFolders))
				built = new BaseFolders(Read("BaseFolders:LogFolder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lleap", "Logs")));
			else if (typeof(T) == typeof(ITimeouts))
				built = new Timeouts(int.Parse(Read("Timeouts:WebRequestTimeoutMs", "10000")));
			else
				throw new NotSupportedException("No configuration section for " + typeof(T).FullName);
			return (T)built;
		}

		private string Read(string key, string defaultValue)
		{
			string value = ConfigurationManager.AppSettings[key];
			_report?.Invoke(value == null ? $"Config {key} = {defaultValue} (default)" : $"Config {key} = {value}");
			return value ?? defaultValue;
		}

		private class BaseFolders : IBaseFolders
		{
			public BaseFolders(string logFolder) { LogFolder = logFolder; }
			public string LogFolder { get; }
		}

		private class Timeouts : ITimeouts
		{
			public Timeouts(int webRequestTimeoutMs) { WebRequestTimeoutMs = webRequestTimeoutMs; }
			public int WebRequestTimeoutMs { get; }
		}
	}
}
