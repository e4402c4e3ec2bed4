/*
 * Reads GeoPackage files by path: checks validity, returns all geometries or those intersecting
 * given ones, and releases a file through a per-path Dispose.
 */
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Interfaces
{
    public interface IGeoPackageHandler
    {
        bool CheckIfFileIsValidGeoPackage(string filePath);

        IList<Geometry> GetAllGeometries(string filePath);

        IList<Geometry> GetIntersectingGeometries(string filePath, IList<Geometry> geometries);

        void Dispose(string filePath);
    }
}
