/*
 * Parses GeoJSON into NetTopologySuite features, writes geometries back to GeoJSON, and reprojects
 * geometries between two LamCoordinateSystem values. Reprojection resolves both systems through
 * the shared CoordinateSystemRepository and builds a ProjNet transformation between them. It then
 * runs the transformation's math transform over a copy of the geometry through
 * MathTransformFilter. Input GeoJSON first passes a cleaning step that removes ",null" before it
 * reaches the reader. Separate helpers judge from the first coordinate whether X and Y are
 * swapped, and swap them.
 */
using System.Text.RegularExpressions;
using AlvoLor.Application.Interfaces;
using AlvoLor.Domain.Models;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using ProjNet.CoordinateSystems.Transformations;

namespace CoordinateTransformer.Impl;

public class GeoTransformer : IGeoTransformer
{
    private static readonly Regex AreCoordinatesFloat = new(@"\d+(\.\d+)*");

    private readonly CoordinateSystemRepository _coordinateSystemRepository;
    private readonly GeoJsonReader _geoJsonReader;

    public GeoTransformer(CoordinateSystemRepository coordinateSystemRepository)
    {
        _coordinateSystemRepository = coordinateSystemRepository;
        _geoJsonReader = new GeoJsonReader();
    }

    public bool IsCoordinateSystemSupported(string coordinateSystem)
    {
        if (string.IsNullOrWhiteSpace(coordinateSystem))
            return false;

        try
        {
            // A bare number such as "4326" is looked up as EPSG:4326, and any other text goes to
            // the name lookup, which also accepts aliases. Any exception from either lookup,
            // including one for a malformed name, is reported as unsupported.
            if (int.TryParse(coordinateSystem, out var srid))
            {
                _ = _coordinateSystemRepository.GetCoordinateSystem(srid);
                return true;
            }

            _ = _coordinateSystemRepository.GetCoordinateSystem(coordinateSystem);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public Feature ConvertToFeature(string geoJson)
    {
        var cleanedGeoJson = CheckAndCleanFeatureGeoJson(geoJson);

        return _geoJsonReader.Read<Feature>(cleanedGeoJson);
    }

    public FeatureCollection ConvertToFeatureCollection(string geoJson)
    {
        var cleanedGeoJson = CheckAndCleanFeatureGeoJson(geoJson);

        return _geoJsonReader.Read<FeatureCollection>(cleanedGeoJson);
    }

    public string GeometryToGeoJson(Geometry geometry)
    {
        var jsonSerializer = GeoJsonSerializer.Create();
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);

        jsonSerializer.Serialize(jsonWriter, geometry);
        return stringWriter.ToString();
    }

    /// Enforce float type.
    /// Raises an exception on violation
    private string CheckAndCleanFeatureGeoJson(string geoJson)
    {
        // Removes every ",null" substring, so a coordinate "[10.5,59.9,null]" becomes
        // "[10.5,59.9]". The replacement applies to the whole text, not only to coordinate arrays.
        var cleanedString = geoJson.Replace(",null", "");

        var areFloats = AreCoordinatesFloat.Matches(cleanedString);
        var errors = areFloats.Where(x => x.Value.Contains(","));
        foreach (var error in errors)
        {
            throw new FormatException("All coordinates must be double values, that is, they must have a decimal dot (.).");
        }

        return cleanedString;
    }

    public Geometry ConvertFeatureToCoordinateSystem(Feature feature, LamCoordinateSystem fromLamCoordinateSystem,
        LamCoordinateSystem toLamCoordinateSystem)
    {
        // When the two systems compare equal, the feature's own geometry instance is returned
        // rather than a copy, so a caller that modifies the result modifies the feature.
        if (fromLamCoordinateSystem.Equals(toLamCoordinateSystem))
        {
            return feature.Geometry;
        }

        var coordinateSystemFrom = ToCoordinateSystem(fromLamCoordinateSystem);
        var coordinateSystemTo = ToCoordinateSystem(toLamCoordinateSystem);
        // A new factory and transformation are built on every call; nothing is cached between
        // conversions.
        var ctFactory = new CoordinateTransformationFactory();
        var transformation = ctFactory.CreateFromCoordinateSystems(coordinateSystemFrom, coordinateSystemTo);

        return Transform(feature.Geometry, transformation.MathTransform);

    }

    /// <summary>
    /// Throws from the repository if the Epsg value is not among the loaded definitions.
    /// </summary>
    private ProjNet.CoordinateSystems.CoordinateSystem ToCoordinateSystem(LamCoordinateSystem lamCoordinateSystem)
    {
        return _coordinateSystemRepository.GetCoordinateSystem(lamCoordinateSystem.Epsg);
    }

    public Geometry ConvertGeometryToCoordinateSystem(Geometry originalGeometry,
        LamCoordinateSystem fromLamCoordinateSystem,
        LamCoordinateSystem toLamCoordinateSystem)
    {
        // Same short-circuit as ConvertFeatureToCoordinateSystem: the input instance itself comes
        // back.
        if (fromLamCoordinateSystem.Equals(toLamCoordinateSystem))
        {
            return originalGeometry;
        }

        var coordinateSystemFrom = ToCoordinateSystem(fromLamCoordinateSystem);
        var coordinateSystemTo = ToCoordinateSystem(toLamCoordinateSystem);
        var ctFactory = new CoordinateTransformationFactory();
        var transformation = ctFactory.CreateFromCoordinateSystems(coordinateSystemFrom, coordinateSystemTo);

        return Transform(originalGeometry, transformation.MathTransform);
    }

    /// Transforms a geometry to another coordinate system.
    public static Geometry Transform(Geometry geometry, MathTransform mathTransform)
    {
        // Works on a copy so the caller's geometry keeps its original coordinates. GeometryChanged
        // then clears cached data such as the envelope, which would otherwise still describe the
        // old coordinates.
        var result = geometry.Copy();
        result.Apply(new MathTransformFilter(mathTransform));
        result.GeometryChanged();
        return result;
    }

    public bool HasSwapXyAxis(Geometry geom)
    {
        if (geom.Coordinates is null || geom.Coordinates.Length == 0)
            return false;

        // Judges only the first coordinate: (59.9, 10.7) gives true because X exceeds Y, while
        // (10.7, 59.9) gives false.
        var coordinate = geom.Coordinates.First();
        return coordinate.X > coordinate.Y;
    }

    public Geometry SwapXyIfNeeded(Geometry geom)
    {
        if (geom.Coordinates is null || geom.Coordinates.Length == 0)
            return geom;

        var coordinate = geom.Coordinates.First();

        // The decision made from the first coordinate is applied to every coordinate, and
        // GeometryChanged below runs whether or not anything was swapped.
        if (coordinate.X > coordinate.Y)
        {
            foreach (var c in geom.Coordinates)
                (c.Y, c.X) = (c.X, c.Y);
        }

        geom.GeometryChanged();
        return geom;
    }
}

/// A MathTransformFilter is a CoordinateSequenceFilter that
/// transforms Geometry coordinate values using the supplied MathTransform
public sealed class MathTransformFilter(MathTransform mathTransform) : ICoordinateSequenceFilter
{
    /// <summary>
    /// Done stays false so every coordinate of every sequence is visited, and GeometryChanged
    /// returning true tells the geometry its coordinates were modified.
    /// </summary>
    public bool Done => false;

    public bool GeometryChanged => true;

    public void Filter(CoordinateSequence seq, int i)
    {
        // Only X and Y are sent to the transform and written back; any Z value in the sequence is
        // left as it was.
        var result = mathTransform.Transform([seq.GetX(i), seq.GetY(i)]);
        seq.SetX(i, result[0]);
        seq.SetY(i, result[1]);
    }
}
