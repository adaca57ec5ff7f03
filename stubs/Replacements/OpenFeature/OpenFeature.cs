// Replacement for the OpenFeature feature-flag library (OpenFeature, OpenFeature.Providers.Memory): one
// process-wide API that hands each flag lookup to the provider set last, and a provider that holds its
// flags in memory.
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenFeature;

namespace OpenFeature
{
	/// <summary>
	/// The source of the flags' values.
	/// </summary>
	public abstract class FeatureProvider
	{
		public abstract Task<bool> ResolveBooleanValueAsync(string flagKey, bool defaultValue);
	}

	public sealed class Api
	{
		private volatile FeatureProvider _provider;

		private Api()
		{
		}

		public static Api Instance { get; } = new Api();

		public Task SetProviderAsync(FeatureProvider provider)
		{
			_provider = provider;
			return Task.CompletedTask;
		}

		public FeatureClient GetClient()
		{
			return new FeatureClient(this);
		}

		internal FeatureProvider Provider => _provider;
	}

	public sealed class FeatureClient
	{
		private readonly Api _api;

		internal FeatureClient(Api api)
		{
			_api = api;
		}

		/// <summary>
		/// The flag's value from the provider that the API holds at the time of the call; the default while it holds none.
		/// </summary>
		public Task<bool> GetBooleanValueAsync(string flagKey, bool defaultValue)
		{
			FeatureProvider provider = _api.Provider;
			return provider == null ? Task.FromResult(defaultValue) : provider.ResolveBooleanValueAsync(flagKey, defaultValue);
		}
	}
}

namespace OpenFeature.Providers.Memory
{
	public class InMemoryProvider : FeatureProvider
	{
		private readonly IDictionary<string, bool> _flags;

		/// <summary>
		/// A provider with no flags: every lookup gives its default.
		/// </summary>
		public InMemoryProvider() : this(new Dictionary<string, bool>())
		{
		}

		public InMemoryProvider(IDictionary<string, bool> flags)
		{
			_flags = flags;
		}

		public override Task<bool> ResolveBooleanValueAsync(string flagKey, bool defaultValue)
		{
			bool value;
			return Task.FromResult(_flags.TryGetValue(flagKey, out value) ? value : defaultValue);
		}
	}
}
