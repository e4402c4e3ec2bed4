/*
 * Reads geometries and ids from a GeoPackage through SQLite. A factory first opens a short-lived
 * connection to read metadata for the first feature table found in gpkg_contents into a
 * GeoPackageInfo. The instance then reuses one lazily opened connection for every query. Spatial
 * queries are built by BuildSpatialQuery and filled by AddBBoxParameters. When an R-tree table is
 * known they prefilter rows by bounding box in SQL; otherwise they return every row and the
 * calling method filters in memory. Blobs are decoded by GeoPackageBinaryReader, and Dispose
 * releases the shared connection.
 */
using Jalledex.GeoPackageHandler.Helper;
using Jalledex.GeoPackageHandler.Models;
using Microsoft.Data.Sqlite;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries.Prepared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Jalledex.GeoPackageHandler;

public class GeoPackageReader : IDisposable
{
    /// <summary>
    /// Loaded once before construction. Its table and column names are spliced, double-quoted, into
    /// every SQL string, and its ConnectionString is used to rebuild the query connection.
    /// </summary>
    protected readonly GeoPackageInfo Info;
    protected readonly GeoPackageBinaryReader BinaryReader;
    /// <summary>
    /// Null until the first query, created or replaced only by GetConnection, and disposed in
    /// Dispose.
    /// </summary>
    private SqliteConnection _connection;
    private bool _disposed;
    /// <summary>
    /// Applied as the Pooling setting of the query connection; the metadata load takes its own
    /// flag.
    /// </summary>
    private readonly bool _enablePool;

    protected GeoPackageReader(GeoPackageInfo info, bool enablePool = true,  NtsGeometryServices? services = null)
    {
        Info = info;
        BinaryReader = new GeoPackageBinaryReader(services);
        _enablePool = enablePool;
    }

    /// <summary>
    /// Metadata is loaded before the constructor runs, so a file without a feature table throws
    /// InvalidOperationException here rather than on the first query.
    /// </summary>
    public static GeoPackageReader Open(string path, bool enablePool = true, NtsGeometryServices? services = null)
    {
        var connectionString = $"Data Source={path}";
        return new GeoPackageReader(LoadGeoPackageInfo(connectionString, enablePool), enablePool, services);
    }

    public static GeoPackageReader OpenFromConnectionString(string connectionString, bool enablePool = true, NtsGeometryServices? services = null)
    {
        return new GeoPackageReader(LoadGeoPackageInfo(connectionString, enablePool), enablePool, services);
    }

    protected static GeoPackageInfo LoadGeoPackageInfo(string connectionString, bool enablePooling = true)
    {
        // The builder's Pooling value overrides any Pooling key already present in the given
        // string.
        var builder = new SqliteConnectionStringBuilder(connectionString)
        {
            Pooling = enablePooling
        };
        using var connection = new SqliteConnection(builder.ToString());
        try
        {
            connection.Open();

            // Get feature table info
            var query = @"
            SELECT c.table_name, c.min_x, c.max_x, c.min_y, c.max_y,
                    g.column_name, g.srs_id
            FROM gpkg_contents c
            LEFT JOIN gpkg_geometry_columns g ON c.table_name = g.table_name
            WHERE c.data_type = 'features'
            LIMIT 1";

            // With no ORDER BY, the query itself does not fix which row comes first when the file
            // has several feature tables.
            using var cmd = new SqliteCommand(query, connection);
            using var reader = cmd.ExecuteReader();

            if (!reader.Read())
                throw new InvalidOperationException("No feature tables found in GeoPackage");

            var tableName = reader.GetString("table_name");
            // The NTS Envelope constructor takes x1, x2, y1, y2, which matches the min_x, max_x,
            // min_y, max_y order read here.
            var extent = new Envelope(
                reader.GetDouble("min_x"),
                reader.GetDouble("max_x"),
                reader.GetDouble("min_y"),
                reader.GetDouble("max_y")
            );

            var geometryColumn = reader.GetString("column_name");
            var srid = reader.GetInt32("srs_id");

            // Both lookups run on the still-open probe connection, before finally closes it.
            var idColumn = GetPrimaryKeyColumn(connection, tableName);
            var rtreeIndex = GetRTreeIndexName(connection, tableName);

            // The caller's original string is stored, not the builder's; GetConnection applies the
            // pooling flag again.
            return new GeoPackageInfo
            {
                TableName = tableName,
                GeometryColumn = geometryColumn,
                IdColumn = idColumn,
                Extent = extent,
                Srid = srid,
                RTreeIndex = rtreeIndex,
                ConnectionString = connectionString
            };
        }
        finally
        {
            // Ensure the connection is closed and returned to the pool.
            if (connection.State != System.Data.ConnectionState.Closed)
            {
                connection.Close();
                connection.Dispose();
            }

            // Empties the pool for this connection string, so no pooled handle from the metadata
            // read stays behind.
            SqliteConnection.ClearPool(connection);
        }
    }

    private static string GetPrimaryKeyColumn(SqliteConnection connection, string tableName)
    {
        var query = $"PRAGMA table_info('{tableName.Replace("'", "''")}')";
        using var cmd = new SqliteCommand(query, connection);
        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            // In table_info, pk is 0 for non-key columns and 1 for the first key column, so a
            // composite key yields its first column.
            if (reader.GetInt32("pk") == 1)
                return reader.GetString("name");
        }

        // Used when no column has pk = 1, such as a table declared without a primary key.
        return "fid";
    }

    /// <summary>
    /// Builds the R-tree table name as rtree_&lt;table&gt;_&lt;column&gt;. Returns null when the
    /// file has no gpkg_extensions table (the table is optional) or the table has no
    /// gpkg_rtree_index extension row, and spatial queries then scan the whole table.
    /// </summary>
    private static string? GetRTreeIndexName(SqliteConnection connection, string tableName)
    {
        using var tableCmd = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'gpkg_extensions'", connection);
        if (Convert.ToInt32(tableCmd.ExecuteScalar()) == 0)
            return null;

        var query = @"
            SELECT 'rtree_' || table_name || '_' || column_name
            FROM gpkg_extensions
            WHERE table_name = @tableName AND extension_name = 'gpkg_rtree_index'";

        using var cmd = new SqliteCommand(query, connection);
        cmd.Parameters.AddWithValue("@tableName", tableName);
        return cmd.ExecuteScalar()?.ToString();
    }

    /// <summary>
    /// Opens the connection on first use and reopens it whenever it is not Open. Callers must not
    /// dispose the returned object, because every query method shares it until Dispose.
    /// </summary>
    protected SqliteConnection GetConnection()
    {
        if (_connection == null || _connection.State != System.Data.ConnectionState.Open)
        {
            // Build connection string with pooling disabled if `_enablePool` is false
            var builder = new SqliteConnectionStringBuilder(Info.ConnectionString)
            {
                Pooling = _enablePool
            };

            // Ensure any previous connection object is disposed before creating a new one
            _connection?.Dispose();
            _connection = new SqliteConnection(builder.ToString());
            _connection.Open();
        }
        return _connection;
    }

    /// <summary>
    /// Returns the stored gpkg_contents bounds; nothing is computed from the rows.
    /// </summary>
    public Envelope GetExtents() => Info.Extent;

    public int GetFeatureCount()
    {
        // Counts every row, including rows whose geometry is null.
        var query = $"SELECT COUNT(*) FROM \"{Info.TableName}\"";
        using var cmd = new SqliteCommand(query, GetConnection());
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public List<Geometry> GetGeometriesInView(Envelope bbox)
    {
        var geometries = new List<Geometry>();

        // Only the geometry column is selected, so ordinal 0 below is the blob.
        var query = BuildSpatialQuery(selectGeometryOnly: true);
        using var cmd = new SqliteCommand(query, GetConnection());
        AddBBoxParameters(cmd, bbox);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (reader.IsDBNull(0)) continue;

            var blob = (byte[])reader.GetValue(0);
            var geometry = BinaryReader.Read(blob);

            if (geometry != null)
            {
                // Points are filtered on their own envelope because their header usually carries
                // no envelope. Other geometries use the header envelope, or their own when stored
                // without one.
                var geomBbox = geometry is Point ? geometry.EnvelopeInternal : BinaryReader.ReadEnvelope(blob) ?? geometry.EnvelopeInternal;
                // Envelope.Intersects counts touching boxes, so a geometry lying on the view edge
                // is kept.
                if (geomBbox != null && bbox.Intersects(geomBbox))
                    geometries.Add(geometry);
            }
        }

        return geometries;
    }

    public List<uint> GetObjectIDsInView(Envelope bbox)
    {
        var ids = new List<uint>();

        // Without an R-tree the query returns every row, so each row's geometry is checked
        // against the view here.
        var hasRTree = !string.IsNullOrEmpty(Info.RTreeIndex);
        // Without an R-tree neither flag is set and the query selects *, so the id and geometry
        // columns are both available for the checks below.
        var query = BuildSpatialQuery(selectIdOnly: hasRTree);
        using var cmd = new SqliteCommand(query, GetConnection());
        AddBBoxParameters(cmd, bbox);

        using var reader = cmd.ExecuteReader();
        // Ordinals are resolved by name once, before the loop.
        var idOrdinal = reader.GetOrdinal(Info.IdColumn);
        var geometryOrdinal = hasRTree ? -1 : reader.GetOrdinal(Info.GeometryColumn);
        while (reader.Read())
        {
            if (!hasRTree)
            {
                var geometry = reader.IsDBNull(geometryOrdinal) ? null : BinaryReader.Read((byte[])reader.GetValue(geometryOrdinal));
                if (geometry == null || !bbox.Intersects(geometry.EnvelopeInternal)) continue;
            }

            ids.Add((uint)reader.GetInt64(idOrdinal));
        }

        return ids;
    }

    public Geometry? GetGeometryById(uint id)
    {
        // Returns null when no row matches, when the geometry is null, or when the blob fails to
        // decode.
        var query = $"SELECT \"{Info.GeometryColumn}\" FROM \"{Info.TableName}\" WHERE \"{Info.IdColumn}\" = @id";
        using var cmd = new SqliteCommand(query, GetConnection());
        cmd.Parameters.AddWithValue("@id", (long)id);

        using var reader = cmd.ExecuteReader();
        if (!reader.Read() || reader.IsDBNull(0)) return null;

        var blob = (byte[])reader.GetValue(0);
        return BinaryReader.Read(blob);
    }

    public List<Geometry> GetIntersectingGeometries(Geometry geometry)
    {
        // A prepared geometry caches index structures, which makes the exact Intersects test
        // cheaper across many candidate rows.
        var prepared = PreparedGeometryFactory.Prepare(geometry);
        var bbox = geometry.EnvelopeInternal;
        var result = new List<Geometry>();

        var query = BuildSpatialQuery(selectGeometryOnly: true);
        using var cmd = new SqliteCommand(query, GetConnection());
        // The input's envelope only prefilters rows in SQL; prepared.Intersects below makes the
        // exact decision.
        AddBBoxParameters(cmd, bbox);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (reader.IsDBNull(0)) continue;

            var blob = (byte[])reader.GetValue(0);
            var geom = BinaryReader.Read(blob);

            if (geom != null && prepared.Intersects(geom))
                result.Add(geom);
        }

        return result;
    }

    public List<Geometry> GetIntersectingGeometries(IList<Geometry> geometryList)
    {
        // Each query decodes fresh objects, so a row hit by several inputs collapses through
        // Geometry's equality override, not by reference.
        var outSet = new HashSet<Geometry>();

        foreach (var geometry in geometryList)
        {
            foreach (var geom in GetIntersectingGeometries(geometry))
                outSet.Add(geom);
        }

        return outSet.ToList();
    }

    /// <summary>
    /// Returns the first row matched by the earliest input that has any match, or null if none
    /// match.
    /// </summary>
    public Geometry? GetFirstIntersectingGeometry(IList<Geometry> featureList)
    {
        foreach (var geometry in featureList)
        {
            foreach (var geom in GetIntersectingGeometries(geometry))
                return geom;
        }
        return null;
    }

    protected string BuildSpatialQuery(bool selectIdOnly = false, bool selectGeometryOnly = false, bool selectAll = false)
    {
        var selectColumn = selectIdOnly ? $"\"{Info.IdColumn}\""
                          : selectGeometryOnly ? $"\"{Info.GeometryColumn}\""
                          : "*";

        var query = $"SELECT {selectColumn} FROM \"{Info.TableName}\"";

        if (!string.IsNullOrEmpty(Info.RTreeIndex))
        {
            query += $" WHERE \"{Info.IdColumn}\" IN (";
            query += $"SELECT id FROM \"{Info.RTreeIndex}\" ";
            // Two boxes overlap when each one's max is at least the other's min on both axes.
            query += "WHERE maxX >= @minX AND minX <= @maxX AND maxY >= @minY AND minY <= @maxY)";
        }

        return query;
    }

    protected void AddBBoxParameters(SqliteCommand cmd, Envelope bbox)
    {
        // Without an R-tree the query has no placeholders, so adding parameters is skipped.
        if (string.IsNullOrEmpty(Info.RTreeIndex)) return;

        // Small epsilon to account for inclusive/exclusive endpoints when comparing doubles
        var epsilonX = bbox.Width * 0.000012 + double.Epsilon;
        // The margin scales with the view size. A view 100 wide gives epsilonX ≈ 0.0012, widening
        // 0..100 to -0.0012..100.0012; a zero-width view adds only double.Epsilon.
        var epsilonY = bbox.Height * 0.000012 + double.Epsilon;

        cmd.Parameters.AddWithValue("@minX", bbox.MinX - epsilonX);
        cmd.Parameters.AddWithValue("@maxX", bbox.MaxX + epsilonX);
        cmd.Parameters.AddWithValue("@minY", bbox.MinY - epsilonY);
        cmd.Parameters.AddWithValue("@maxY", bbox.MaxY + epsilonY);
    }

    public void Dispose()
    {
        // A second call returns at once, so the pool is cleared at most once.
        if (_disposed) return;
        _connection?.Dispose();
        _disposed = true;

        if (_connection != null)
        {
            SqliteConnection.ClearPool(_connection);
        }
    }
}
