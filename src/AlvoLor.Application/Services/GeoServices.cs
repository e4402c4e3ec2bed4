/*
 * Wraps a geometry transformer for three tasks: parsing GeoJSON into features, reprojecting a
 * feature from SWEREF99TM to the coordinate system named in settings, and swapping X/Y on
 * geometries where the transformer finds it needed.
 */
using AlvoLor.Application.Configurations;
using Microsoft.Extensions.Options;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Domain.Models;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Services;

public class GeoServices(IOptions<LamSettings> lamSettings, IGeoTransformer geoTransformer) : IGeoServices
{
    /// <summary>
    /// Reads the geojson items into features.
    /// </summary>
    public IEnumerable<Feature> GetFeatures(string geoJson)
    {
        // Each collection item is cast to Feature lazily, so a non-Feature item throws
        // InvalidCastException only when the result is enumerated.
        return geoTransformer.ConvertToFeatureCollection(geoJson).Select(x => (Feature)x);
    }

    /// <summary>
    /// Converts the feature to a new coordinate system
    /// </summary>
    public Geometry ConvertGeometry(Feature feature)
    {
        var fromCoordinateSystem = LamCoordinateSystem.SWEREF99TM;
        // The source system is fixed, while the target is built from the configured
        // CoordinateSystem value on every call.
        var toCoordinateSystem = new LamCoordinateSystem(lamSettings.Value.CoordinateSystem);
        return geoTransformer.ConvertFeatureToCoordinateSystem(feature, fromCoordinateSystem, toCoordinateSystem);
    }

    ///<inheritdoc/>
    public void SwapCoordinatesIfNeeded(List<Geometry> geometries)
    {
        foreach (var g in geometries)
        {
            // Any return value from the transformer is discarded, so a swap takes effect only if
            // it alters the geometry object itself.
            geoTransformer.SwapXyIfNeeded(g);
        }
    }
}
