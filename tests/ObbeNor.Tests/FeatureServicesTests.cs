/*
 * Checks that a JSON flags file, set as the OpenFeature provider, turns Junior2Training on and off
 * as FeaturesManager reports it, through an IFeatureService built by AddFeatureServices. The flag
 * is checked as true and then as false, so a value left from an earlier round cannot pass.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ObbeNor.FeatureServices;
using OpenFeature;
using Xunit;

namespace ObbeNor.Tests
{
	public class FeatureServicesTests
	{
		[Fact]
		public async Task FlagsFileTurnsJunior2TrainingOnAndOff()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-flags.json");
			var services = new ServiceCollection();
			services.AddFeatureServices();
			// ValidateOnBuild makes the build fail if a registered service cannot be constructed.
			FeaturesManager.Initialize(services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true }).GetRequiredService<IFeatureService>());

			foreach (bool on in new[] { true, false })
			{
				File.WriteAllText(path, "{ \"Junior2Training\": " + (on ? "true" : "false") + " }");
				await Api.Instance.SetProviderAsync(new JsonFileProvider(path));

				Assert.Equal(on, FeaturesManager.IsEnabled(AppFeature.Junior2Training));
			}
			// The temporary file is deleted only when every assertion passes.
			File.Delete(path);
		}
	}
}
