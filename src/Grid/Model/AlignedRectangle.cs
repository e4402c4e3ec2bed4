/*
 * Builds a closed, axis-aligned rectangle polygon from its minimum and maximum corners.
 */
using NetTopologySuite.Geometries;

namespace Grid.Model
{
    internal class AlignedRectangle
    {
        internal AlignedRectangle(double minX, double minY, double maxX, double maxY)
        {
            // The ring starts and ends at the same minimum corner, since a linear ring must be
            // closed.
            Geometry = new Polygon(new LinearRing(new[]
            {
                new Coordinate(minX, minY),
                new Coordinate(maxX, minY),
                new Coordinate(maxX, maxY),
                new Coordinate(minX, maxY),
                new Coordinate(minX, minY)
            }));
        }

        internal Geometry Geometry { get; }
    }
}
