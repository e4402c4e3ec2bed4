/*
 * Holds the metadata read once when a reader opens: table, geometry and id column names, extent,
 * SRID, optional R-tree table and connection string.
 */
using NetTopologySuite.Geometries;

namespace Jalledex.GeoPackageHandler.Models;

public class GeoPackageInfo
{
    public required string TableName { get; init; }
    public required string GeometryColumn { get; init; }
    public required string IdColumn { get; init; }
    public required Envelope Extent { get; init; }
    public required int Srid { get; init; }
    public string? RTreeIndex { get; init; }
    public required string ConnectionString { get; init; }
}
