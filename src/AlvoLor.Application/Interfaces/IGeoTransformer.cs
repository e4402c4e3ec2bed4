/*
 * Converts GIS data. It checks coordinate system names such as the LamSettings value, parses
 * GeoJSON into features or collections, and writes geometries back to GeoJSON. It also reprojects
 * between two LamCoordinateSystem values and detects or swaps X/Y axis order.
 */
using AlvoLor.Domain.Models;

using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Interfaces
{
    public interface IGeoTransformer
    {
        bool IsCoordinateSystemSupported(string coordinateSystem);

        Feature ConvertToFeature(string geoJson);

        FeatureCollection ConvertToFeatureCollection(string geoJson);

        string GeometryToGeoJson(Geometry geometry);

        Geometry ConvertFeatureToCoordinateSystem(Feature feature, LamCoordinateSystem fromLamCoordinateSystem, LamCoordinateSystem toLamCoordinateSystem);

        Geometry ConvertGeometryToCoordinateSystem(Geometry originalGeometry, LamCoordinateSystem fromLamCoordinateSystem, LamCoordinateSystem toLamCoordinateSystem);

        Geometry SwapXyIfNeeded(Geometry geom);

        bool HasSwapXyAxis(Geometry geom);
    }
}
