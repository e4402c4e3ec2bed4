using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Simplify;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    /// <summary>
    /// Builds polygons from cell names of the form "x_y", where each number times 1000 gives the
    /// corner of a 1000-unit square.
    /// </summary>
    public static class GeometryConverter
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>
        /// Creates a list of polygons based on the input string arrays
        /// </summary>
        public static List<Polygon> FromGridToIPolygon(List<string[]> blockArray)
        {
            return FromGridToIGeometry(blockArray).Cast<Polygon>().ToList();
        }

        /// <summary>
        /// Creates a list of geometries based on the input string arrays
        /// </summary>
        public static List<Geometry> FromGridToIGeometry(List<string[]> blockArray)
        {
            var geometryList = new List<Geometry>();
            foreach(var block in blockArray)
            {
                foreach(var geometryUnion in CreateGeometryUnion(block))
                {
                    // Tolerance 0 only removes collinear vertices left by the union.
                    var subject = TopologyPreservingSimplifier.Simplify(geometryUnion, 0);
                    // A negative buffer of 100 shrinks each shape; parts narrower than 200 can
                    // vanish or split into several polygons.
                    subject = subject.Buffer(-100, new BufferParameters { EndCapStyle = EndCapStyle.Square });
                    // Tolerance 10 then smooths the shrunken outline without changing topology.
                    subject = TopologyPreservingSimplifier.Simplify(subject, 10);

                    // Multi-part results are flattened so the caller gets single polygons.
                    switch (subject)
                    {
                        case MultiPolygon multiPolygon:
                            geometryList.AddRange(multiPolygon.Geometries);
                            break;
                        default:    
                            geometryList.Add(subject);
                            break;
                    }
                }
            }
            return geometryList;
        }

        /// <summary>
        /// Creates geometry union from the string array, which represents squares. If a geometry within the block contains an hole,
        /// the geometry gets added, and the next geometry within the block becomes the default geometry for creating the union
        /// </summary>
        private static List<Geometry> CreateGeometryUnion(string[] block)
        {
            // An empty block gives no geometries.
            if (block.Length == 0) return new List<Geometry>();
            var geometryList = new List<Geometry>();
            if(block.Length == 1)
            {
                geometryList.Add(CreateGeometry(block[0]));
            }
            else if(block.Length > 1)
            {
                var baseGeometry = CreateGeometry(block[0]);
                for(var i = 1; i < block.Length; i++)
                {
                    var geo = CreateGeometry(block[i]);
                    var union = baseGeometry.Union(geo);
                    // A union that would enclose a hole is refused: the current shape is kept and
                    // a new one starts at this cell, so no output polygon has holes.
                    if (HasGeometryHole(union))
                    {
                        geometryList.Add(baseGeometry);
                        baseGeometry = geo;
                        continue;
                    }
                    else
                    {
                        baseGeometry = union;
                    }
                }
                geometryList.Add(baseGeometry);
            }
            return geometryList;
        }

        /// <summary>
        /// Checks whether or not a geometry has an hole
        /// </summary>
        private static bool HasGeometryHole(Geometry geometry)
        {
            switch (geometry)
            {
                case MultiPolygon multiPolygon:
                    return multiPolygon.Geometries.Cast<Polygon>().Any(polygon => polygon.Holes.Length != 0);
                default:
                    // Any result that is not a MultiPolygon is cast to Polygon; another type
                    // throws InvalidCastException.
                    return ((Polygon)geometry).Holes.Length != 0;
            }
        }

        /// <summary>
        /// Creator for geometries, using the NetTopologySuite library.
        /// </summary>
        private static Geometry CreateGeometry(string square)
        {
            var split = square.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            // Names without exactly two non-empty parts yield null. Example: "12_34" gives the
            // square from 12000,34000 to 13000,35000.
            if (split.Length != 2) return null;
            // double.Parse uses the current culture, so decimal separators depend on it.
            double x = double.Parse(split[0]) * 1000;
            double y = double.Parse(split[1]) * 1000;

            var cords = new Coordinate[5];
            cords[0] = new Coordinate(x, y);
            cords[1] = new Coordinate(x + 1000, y);
            cords[2] = new Coordinate(x + 1000, y + 1000);
            cords[3] = new Coordinate(x, y + 1000);
            cords[4] = new Coordinate(x, y);
            var linear = Factory.CreateLinearRing(cords);
            return Factory.CreatePolygon(linear, null);
        }
    }
}
