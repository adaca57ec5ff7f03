using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share the process-wide app settings, the log and the stand-ins, and Mono may let a second
// thread run test code while the first is still in the module initializer below: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace ObbeNor.Tests
{
	/// <summary>
	/// .NET Framework keeps one process-wide AppSettings collection that a program may change in memory, as
	/// Log does with its log folder; Mono hands out a new read-only copy on each call (mono/mono#11751).
	/// Before any test runs, the configuration system is wrapped so that AppSettings behaves as on the
	/// platform that the program is built for; every other section comes from Mono's own.
	/// </summary>
	internal sealed class WritableAppSettings : IInternalConfigSystem
	{
		private readonly IInternalConfigSystem _inner;
		private readonly NameValueCollection _appSettings;

		private WritableAppSettings(IInternalConfigSystem inner, NameValueCollection appSettings)
		{
			_inner = inner;
			_appSettings = appSettings;
		}

		[ModuleInitializer]
		internal static void Install()
		{
			var settings = new NameValueCollection(ConfigurationManager.AppSettings);
			FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
			field.SetValue(null, new WritableAppSettings((IInternalConfigSystem)field.GetValue(null), settings));
		}

		public object GetSection(string configKey) => configKey == "appSettings" ? _appSettings : _inner.GetSection(configKey);

		public void RefreshConfig(string sectionName) => _inner.RefreshConfig(sectionName);

		public bool SupportsUserConfig => _inner.SupportsUserConfig;
	}
}
