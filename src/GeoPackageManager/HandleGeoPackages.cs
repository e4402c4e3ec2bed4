/*
 * Opens GeoPackage files and keeps one open reader per file path, so repeated geometry queries
 * reuse it until Dispose(filePath) closes it and drops it from the cache. The validity check opens
 * a reader and closes it at once, logging any failure and returning false instead of throwing. The
 * query methods open a reader on first use.
 */
using AlvoLor.Application.Interfaces;
using Jalledex.GeoPackageHandler;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;

namespace GeoPackageManager;

public class HandleGeoPackages: IGeoPackageHandler
{
    private readonly ILogger<HandleGeoPackages> _logger;
    /// <summary>
    /// Keys are the exact path strings, so two spellings of one file get separate readers.
    /// </summary>
    private readonly IDictionary<string, GeoPackageReader> _geoPackageReaders;
    
    
    public HandleGeoPackages( ILogger<HandleGeoPackages> logger)
    {
        _logger = logger;
        _geoPackageReaders = new Dictionary<string, GeoPackageReader>();
    }

    public bool CheckIfFileIsValidGeoPackage(string filePath)
    {
        try
        {
           // Only whether Open throws matters; the reader is disposed when the try block ends.
           using var reader = GeoPackageReader.Open(filePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"When checking if file is geoPackage it failed, file: {filePath}");
            return false;
        }
        return true;
    }

    public void Dispose(string filePath)
    {
        if (_geoPackageReaders.TryGetValue(filePath, out var reader))
        {
            reader.Dispose();
            _geoPackageReaders.Remove(filePath);
        }
    }

    public IList<Geometry> GetAllGeometries(string filePath)
    {
        var geoPackageReader = GetGeoPackageReader(filePath);
        // The query area is the file's own extent, so the result covers its geometries.
        var thisExtent = geoPackageReader.GetExtents();
        return geoPackageReader.GetGeometriesInView(thisExtent);
    }

    public IList<Geometry> GetIntersectingGeometries(string filePath, IList<Geometry> geometries)
    {
        var geoPackageReader = GetGeoPackageReader(filePath);
        return geoPackageReader.GetIntersectingGeometries(geometries);
    }

    private GeoPackageReader GetGeoPackageReader(string filePath)
    {
        if (_geoPackageReaders.TryGetValue(filePath, out var reader))
        {
            return reader;
        }

        // A new reader builds an index only when not running on Windows.
        var createIndex = !OperatingSystem.IsWindows();
        var geoPackageReader = GeoPackageReader.Open(filePath, createIndex);
        _geoPackageReaders.Add(filePath, geoPackageReader);
        return geoPackageReader;
    }
}
