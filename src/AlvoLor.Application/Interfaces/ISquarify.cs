/*
 * Combines geometries into one Geometry, defaulting to 4 threads, size 1000 and no buffer.
 */
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Interfaces
{
    public interface ISquarify
    {
        Geometry ToSquare(IList<Geometry> geometries, int threads = 4, double squareSize = 1000, double bufferSize = 0);
    }
}
