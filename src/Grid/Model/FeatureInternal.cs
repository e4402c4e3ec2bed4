/*
 * Json.NET model of one GeoJSON feature, serialized as type, geometry, then properties.
 */
using Newtonsoft.Json;
namespace Grid.Model
{
    internal class FeatureInternal
    {
        public FeatureInternal()
        {
            // A feature read without a properties key keeps this empty dictionary and writes it
            // back as an empty object.
            properties = new System.Collections.Generic.Dictionary<string, string>();
        }

        [JsonProperty(Order = 1)]
        public string type { get; set; }
        [JsonProperty(Order = 2)]
        public object geometry { get; set; }
        [JsonProperty(Order = 3)]
        public object properties { get; set; }
    }
}
