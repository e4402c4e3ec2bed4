/*
 * Extends the reader to return NTS Features with attributes. Queries select whole rows, and
 * ExtractFeatureDataAndAttributes splits each row into a decoded geometry, an attribute dictionary
 * and the row id. The public methods wrap these into Features or merge them across several inputs.
 * The factories take a disablePool flag that is inverted before it reaches the base pooling flag.
 * The base's shared connection, R-tree prefilter and Dispose rules apply unchanged.
 */
using Jalledex.GeoPackageHandler.Helper;
using Jalledex.GeoPackageHandler.Models;
using Microsoft.Data.Sqlite;
using NetTopologySuite;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalledex.GeoPackageHandler;

public class GeoPackageReaderWithFeatures : GeoPackageReader
{
    /// <summary>
    /// Private, so instances come only from the factories below.
    /// </summary>
    private GeoPackageReaderWithFeatures(GeoPackageInfo info, bool enablePool = false, NtsGeometryServices? services = null)
        : base(info, enablePool, services)
    {
    }

    /// <summary>
    /// The metadata probe always runs with pooling on.
    /// </summary>
    public static new GeoPackageReaderWithFeatures Open(string path, bool disablePool = false, NtsGeometryServices? services = null)
    {
        var connectionString = $"Data Source={path}";
        // Because of the inversion, query pooling is on unless disablePool is passed as true.
        return new GeoPackageReaderWithFeatures(GeoPackageReader.LoadGeoPackageInfo(connectionString), !disablePool, services);
    }

    public static new GeoPackageReaderWithFeatures OpenFromConnectionString(string connectionString, bool disablePool = false, NtsGeometryServices? services = null)
    {
        return new GeoPackageReaderWithFeatures(GeoPackageReader.LoadGeoPackageInfo(connectionString), !disablePool, services);
    }

    public Feature? GetFeature(uint id)
    {
        var query = $"SELECT * FROM \"{Info.TableName}\" WHERE \"{Info.IdColumn}\" = @id";
        using var cmd = new SqliteCommand(query, GetConnection());
        cmd.Parameters.AddWithValue("@id", (long)id);

        using var reader = cmd.ExecuteReader();
        if (!reader.Read()) return null;

        var attributes = new Dictionary<string, object>();
        // Only needed to satisfy the ref parameter; its final value is not returned.
        uint? idOut = id;

        var geometry = ExtractFeatureDataAndAttributes(reader, attributes, ref idOut);
        // An existing row still yields null when its geometry is null or fails to decode.
        if (geometry == null) return null;

        var attributesTable = new AttributesTable(attributes);
        return new Feature(geometry, attributesTable);
    }

    public List<Feature> GetIntersectingFeatures(Geometry geometry)
    {
        return GetIntersectingFeaturesWithId(geometry).Select(kv => kv.Key).ToList();
    }

    public List<KeyValuePair<Feature, uint?>> GetIntersectingFeaturesWithId(Geometry geometry)
    {
        var prepared = PreparedGeometryFactory.Prepare(geometry);
        var bbox = geometry.EnvelopeInternal;
        var result = new List<KeyValuePair<Feature, uint?>>();

        // selectAll alone selects *, so every column reaches the extractor.
        var query = BuildSpatialQuery(false, false, selectAll: true);
        using var cmd = new SqliteCommand(query, GetConnection());
        AddBBoxParameters(cmd, bbox);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var attributes = new Dictionary<string, object>();
            // Stays null when the row's id column is null.
            uint? id = null;

            var geom = ExtractFeatureDataAndAttributes(reader, attributes, ref id);
            if (geom == null || !prepared.Intersects(geom)) continue;

            var attributesTable = new AttributesTable(attributes);

            var feature = new Feature(geom, attributesTable);

            result.Add(new(feature, id));
        }

        return result;
    }

    /// <summary>
    /// Fills attributes from every column except a decoded geometry blob, including the id column.
    /// A null geometry column falls through and is stored as a null attribute. The id is taken from
    /// the IdColumn value, and null values are kept as null entries.
    /// </summary>
    private Geometry? ExtractFeatureDataAndAttributes(SqliteDataReader reader, Dictionary<string, object> attributes, ref uint? id)
    {
        Geometry? geometry = null;

        for (int i = 0; i < reader.FieldCount; i++)
        {
            var fieldName = reader.GetName(i);
            var value = reader.IsDBNull(i) ? null : reader.GetValue(i);

            if (fieldName == Info.GeometryColumn && value is byte[] blob)
            {
                geometry = BinaryReader.Read(blob);
                continue;
            }

            if (fieldName == Info.IdColumn && value != null)
            {
                // Convert.ToInt64 accepts the integer SQLite returns, and the result is then cast
                // to uint.
                id = (uint)Convert.ToInt64(value);
            }

            attributes[fieldName] = value;
        }

        return geometry;
    }


    public List<Feature> GetIntersectingFeatures(IList<Feature> featureList)
    {
        // Rows without an id get keys counting down from 9999, so they are not merged with each
        // other. Rows that share an id are merged, and the last feature found wins; two inputs
        // both hitting fid 5 leave one entry.
        var genid = 9999u;

        var dictOut = new Dictionary<uint, Feature>();

        foreach (var feature in featureList)
        {
            foreach (var kv in GetIntersectingFeaturesWithId(feature.Geometry))
            {
                dictOut[kv.Value ?? genid--] = kv.Key;
            }
        }
        return dictOut.Values.ToList();
    }

    public List<Geometry> GetIntersectingGeometries(IList<Feature> featureList)
    {
        var outSet = new HashSet<Geometry>();

        foreach (var feature in featureList)
        {
            // Each feature's geometry goes through the base single-geometry query, and the set
            // merges repeated hits.
            foreach (var geom in base.GetIntersectingGeometries(feature.Geometry))
                outSet.Add(geom);
        }

        return outSet.ToList();
    }

    public Geometry? GetFirstIntersectingGeometry(IList<Feature> featureList)
    {
        foreach (var geometry in featureList)
        {
            // Returns the first hit of the earliest feature with any match, or null.
            foreach (var geom in base.GetIntersectingGeometries(geometry.Geometry))
                return geom;
        }


        return null;
    }
}
