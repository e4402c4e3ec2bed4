/*
 * Json.NET model of a GeoJSON feature collection that reads each feature as a FeatureInternal
 * before re-serializing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Grid.Model
{
    internal class FeatureCollectionInternal
    {
        [JsonProperty(Order = 1)]
        public string type { get; set; }
        [JsonProperty(Order = 1)]
        public List<FeatureInternal> features { get; set; }
    }
}
