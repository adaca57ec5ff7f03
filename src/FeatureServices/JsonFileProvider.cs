using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using OpenFeature.Providers.Memory;

namespace ObbeNor.FeatureServices
{
    /// <summary>
    /// The feature flags of a JSON file that maps each flag's name to true or false, such as
    /// { "Junior2Training": true }. The file is read once, when the provider is made.
    /// </summary>
    public class JsonFileProvider : InMemoryProvider
    {
        public JsonFileProvider(string path) : base(Read(path))
        {
        }

        private static Dictionary<string, bool> Read(string path)
        {
            var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, bool>),
                new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var stream = File.OpenRead(path))
            {
                return (Dictionary<string, bool>)serializer.ReadObject(stream);
            }
        }
    }
}
