/*
 * Declares GeoJSON helpers: parsing a string into features, converting a feature to a geometry,
 * and adjusting coordinates of a supplied list.
 */
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Interfaces.Services
{
    public interface IGeoServices
    {
        Geometry ConvertGeometry(Feature feature);
        IEnumerable<Feature> GetFeatures(string geoJson);
        void SwapCoordinatesIfNeeded(List<Geometry> geometries);
    }
}
