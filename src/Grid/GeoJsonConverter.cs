using Grid.Model;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Quadtree;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Simplify;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Grid
{
    /// <summary>
    /// Static helpers with no shared state beyond MaxTimeoutValueForValidationRegex, which is read
    /// on every validation, so changing it affects all later calls.
    /// </summary>
    public static class GeoJsonConverter
    {
        /// <summary>
        ///     The timeout in seconds that is used for the regex validation. Default value is 30 seconds.
        /// </summary>
        public static int MaxTimeoutValueForValidationRegex = 30;

        /// <summary>
        ///     Converts an IEnumerable collection of geometries to a String list containing GeoJson.
        /// </summary>
        /// <param name="geometries">IEnumerable collection of Geometries</param>
        /// <returns>List of geoJson</returns>
        public static List<string> ConvertToGeoJson(
            IEnumerable<Geometry> geometries)
        {
            return geometries.Select(ConvertToGeoJson).ToList();
        }

        /// <summary>
        ///     Converts a geometry to a GeoJson.
        /// </summary>
        /// <param name="geometry">The geometry to be converted.</param>
        /// <returns>String containing geometry as GeoJson.</returns>
        public static string ConvertToGeoJson(Geometry geometry)
        {
            var geoJsonWriter = new GeoJsonWriter();
            return geoJsonWriter.Write(geometry);
        }

        /// <summary>
        ///     Converts and assigns an attribute to a Feature.
        /// </summary>
        /// <param name="feature">The Feature to be converted and contain the geometry and attribute</param>
        /// <param name="attributeList">
        ///     The key, value string to be assigned to the Feature.
        /// </param>
        /// <returns>A geoJson Feature containing the geometry and Attribute</returns>
        public static string ToGeoJson(Feature feature,
            IList<KeyValuePair<string, string>> attributeList = null)
        {
            if (attributeList != null)
            {
                var table = new AttributesTable();
                foreach (var att in attributeList)
                    table.Add(att.Key, att.Value);

                feature.Attributes = table;
            }

            var geoJsonWriter = new GeoJsonWriter();
            return geoJsonWriter.Write(feature);
        }

        /// <summary>
        /// Creates a single GeoJson feature
        /// </summary>
        /// <param name="geometry">The geometry container used in the GeoJson feature</param>
        /// <param name="attributeList">
        ///     The key, value string to be assigned to the Feature.
        /// </param>
        public static Feature CreateFeature(Geometry geometry,
            IList<KeyValuePair<string, string>> attributeList = null)
        {
            var table = new AttributesTable();
            if (attributeList != null)
                foreach (var attribute in attributeList)
                    table.Add(attribute.Key, attribute.Value);

            return new Feature
            {
                Attributes = table,
                Geometry = geometry
            };
        }

        /// <summary>
        ///     Creates a feature collection usable for GeoJson serialization.
        /// </summary>
        /// <param name="features">The features to be contained in the FeatureCollection.</param>
        /// <returns>The serialized featureCollection.</returns>
        public static string CreateFeatureCollection(IEnumerable<Feature> features)
        {
            var collection = new FeatureCollection();
            foreach (var feature in features) collection.Add(feature);

            var geoJsonWriter = new GeoJsonWriter();
            return geoJsonWriter.Write(collection);
        }

        /// <summary>
        ///     Converts a geoJson string to a geometry.
        /// </summary>
        /// <param name="geoJson">
        /// A String containing the geometry serialized as geoJson.
        /// It must not contain any nulls.
        /// </param>
        /// <returns>
        ///     The geometry.
        /// </returns>
        public static Geometry ConvertToGeometry(string geoJson)
        {
            // Runs before parsing so a coordinate containing null fails with a FormatException
            // instead of reaching the reader.
            ValidateCoordinateFormatting(geoJson);
            var factory = new GeometryFactory();
            var settings = new JsonSerializerSettings();
            // The third argument is passed to the reader as the coordinate dimension setting, so
            // up to three ordinates are read per position.
            var reader = new GeoJsonReader(factory, settings, 3);
            return reader.Read<Geometry>(geoJson);
        }

        /// <summary>
        ///     Converts a GeoJson to geometries.
        /// </summary>
        /// <param name="geoJson">Input geoJson</param>
        /// <param name="toSquares">Given whether or not the geometries should be transformed to squares</param>
        /// <param name="squareSize">Given the size of the squares</param>
        /// <param name="bufferSize">Given buffer size</param>
        public static List<Geometry> ConvertToGeometry(IEnumerable<string> geoJson,
            bool toSquares = false, double squareSize = 1000, double bufferSize = 0)
        {
            // Each string is validated and parsed on its own, so one bad entry throws and no list
            // is returned.
            var geometries = geoJson.Select(ConvertToGeometry).ToList();

            if (!toSquares)
                return geometries;

            // Four worker threads are fixed here; the result is one merged geometry, not one per
            // input.
            var geometry = ConvertToSquares(geometries, 4, squareSize, bufferSize);
            return new List<Geometry>{geometry};
        }

        /// <summary>
        ///     Used for converting a geoJson string to a feature.
        /// </summary>
        /// <param name="geoJsonFeature">
        ///     The GeoJson string.
        /// </param>
        /// <returns>
        ///     A Feature.
        /// </returns>
        public static Feature ConvertToFeature(string geoJsonFeature)
        {
            ValidateCoordinateFormatting(geoJsonFeature);
            // Round-tripping through FeatureInternal rewrites the feature with its members in the
            // fixed order type, geometry, properties before the GeoJsonReader sees it.
            var internalFeature = JsonConvert.DeserializeObject<FeatureInternal>(geoJsonFeature);
            var jsonString = JsonConvert.SerializeObject(internalFeature, Formatting.Indented);
            var reader = new GeoJsonReader();
            return reader.Read<Feature>(jsonString);
        }

        /// <summary>
        ///     Used for converting a geoJson string to a feature collection.
        /// </summary>
        /// <param name="geoJsonFeatureCollection">
        ///     The GeoJson string.
        /// </param>
        /// <returns>
        ///     A FeatureCollection.
        /// </returns>
        public static FeatureCollection ConvertToFeatureCollection(string geoJsonFeatureCollection)
        {
            ValidateCoordinateFormatting(geoJsonFeatureCollection);

            var featureCollection =
                JsonConvert.DeserializeObject<FeatureCollectionInternal>(geoJsonFeatureCollection);
            // Re-serialized through FeatureCollectionInternal so every feature inside is
            // normalized the same way as in ConvertToFeature.
            var jsonString = JsonConvert.SerializeObject(featureCollection, Formatting.None);
            var reader = new GeoJsonReader();
            return reader.Read<FeatureCollection>(jsonString);
        }

        public static FeatureCollection ConvertToFeatureCollection(string geoJsonFeatureCollection, bool toSquares,
            double squareSize = 1000, double bufferSize = 0)
        {
            var featureCollection = ConvertToFeatureCollection(geoJsonFeatureCollection);

            if (!toSquares)
                return featureCollection;

            // All feature attributes are dropped; the returned collection holds a single feature
            // with an empty attribute table.
            var geometry = ConvertToSquares(featureCollection.Select(x => x.Geometry).ToList(), 4, squareSize,
                bufferSize);

            var collection = new FeatureCollection();
            collection.Add(CreateFeature(geometry));

            return collection;
        }

        /// <summary>
        ///     Checks whether or not the json contains any nulls in the coordinates element.
        /// </summary>
        /// <param name="geoJson">GeoJson as a string</param>
        private static void ValidateCoordinateFormatting(string geoJson)
        {
            // Matches a literal null inside the value of a "coordinates" key, which holds only
            // brackets, numbers, commas and white space, on one line or several and with or without
            // spaces; the timeout bounds matching time on large or hostile input and a timeout
            // throws RegexMatchTimeoutException.
            if (Regex.IsMatch(geoJson, @"coordinates""\s*:[-+.\deE\s,\[\]]*(?<thebad>null)", RegexOptions.None,
                new TimeSpan(0, 0, MaxTimeoutValueForValidationRegex)))
                throw new FormatException("All coordinates must have a value, no nulls allowed.");
        }

        public static Geometry ConvertToSquares(IEnumerable<Geometry> geometries, int threads = 4, double squareSize = 1000,
            double bufferSize = 0)
        {
            // Zero threads would leave nothing to signal the wait below, so it would block
            // forever.
            if (threads < 1)
                throw new ArgumentException("Number threads must be at least 1.", "threads");
            // Squares below 10 m are refused here, before any worker starts, so the caller gets the
            // exception and not a worker thread, where it would end the process.
            if (squareSize < 10) throw new ArgumentOutOfRangeException("squareSize", "The squaresize cannot be below 10m!");

            DateTime start = DateTime.Now;
            var strTree = new STRtree<Geometry>();
            var fullArea = new Envelope();
            int numGeometries = 0;
            foreach (var geometry in geometries)
            {
                var buffered = geometry;
                if (bufferSize > 0)
                {
                    // Buffering grows each input before indexing, so squares within bufferSize of
                    // a shape are also selected.
                    buffered = geometry.Buffer(bufferSize);
                }

                // Insert the geometries into the STR tree
                // We need this so that we can query subsets defined by the envelopes below
                strTree.Insert(buffered.EnvelopeInternal, buffered);
                fullArea.ExpandToInclude(buffered.EnvelopeInternal);
                numGeometries++;
            }

            // Square root of the area in km², i.e. the side of an equally large square in km.
            // Example: an extent of 100 km by 100 km gives 100.
            var fullAreaInKm = Math.Sqrt(fullArea.Area / (1000 * 1000));
            // Doubles from 32 until it covers that side: 100 km gives 128.
            var envSize = 32;
            while (fullAreaInKm > envSize) envSize *= 2;

            // With 4 threads, 128 becomes 32, so work tiles are up to 32 km by 32 km (1,024 km²),
            // which gives more tiles than threads.
            envSize /= threads;
            // Tiles are built once up front; the queue is only touched under the sync lock.
            var workQueue = new Queue<Envelope>(SubdivideEnvelope(fullArea, (1d * envSize * envSize) * 1000 * 1000));

            Console.WriteLine("There will be {0} square geometries to run. The square size is: {1}. Num of geometries: {2}",
                workQueue.Count, envSize, numGeometries);

            // Set only when the last running worker leaves, so WaitOne returns after all work is
            // done. Every worker is counted before any starts, so no worker touches the event after
            // it is set and disposed.
            using var sync = new ManualResetEvent(false);
            int numberRunning = threads;

            var results = new List<Geometry>();

            for (var i = 0; i < threads; i++)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            Envelope squareEnvelope = null;

                            lock (sync)
                            {
                                // An empty queue ends the worker; the finally block still runs and
                                // decrements the counter.
                                if (workQueue.Count <= 0) return;

                                squareEnvelope = workQueue.Dequeue();
                                Console.WriteLine("There are {0} squares left ", workQueue.Count);
                            }

                            // Runs outside the lock so tiles are processed in parallel; the STR
                            // tree is only queried here.
                            var geometry = ToSquares(strTree, squareEnvelope, squareSize);
                            if (geometry != null)
                                lock (sync) results.Add(geometry);
                        }
                    }
                    finally
                    {
                        lock (sync)
                        {
                            numberRunning--;
                            if (numberRunning <= 0) sync.Set();
                        }
                    }
                });

                thread.Start();
            }

            sync.WaitOne();

            Geometry result;
            if (results.Count > 0)
            {
                var watch = new Stopwatch();
                watch.Start();
                // Tiles are unioned so squares on shared tile borders merge; a tolerance of 0 only
                // removes redundant vertices.
                result = TopologyPreservingSimplifier.Simplify(CreateUnion(results), 0d);
                watch.Stop();
                Console.WriteLine("Simplify took {0} milliseconds", watch.ElapsedMilliseconds);
            }
            else
            {
                // No tile touched any input, so an empty collection is returned rather than null.
                result = new GeometryCollection(new Geometry[0]);
            }

            Console.WriteLine("Simplified {0} geometries into {1} km-square geometries ({3} km²). Took {2}.",
                numGeometries, result.NumGeometries, DateTime.Now - start, result.Area / (1000 * 1000));
            return result;
        }


        private static Geometry ToSquares(STRtree<Geometry> strTree, Envelope areaEnvelope, double squareSize = 1000)
        {
            // Snaps corners down to the square grid so squares line up across tiles. Example: size
            // 1000 and MinX 2500 give 2000.
            var lowerBoundarySquareCorner =
                new Coordinate(Math.Floor(areaEnvelope.MinX / squareSize) * squareSize,
                    Math.Floor(areaEnvelope.MinY / squareSize) * squareSize);

            var upperBoundarySquareCorner =
                new Coordinate(Math.Floor(areaEnvelope.MaxX / squareSize) * squareSize,
                    Math.Floor(areaEnvelope.MaxY / squareSize) * squareSize);

            var intersectingSquares = new Quadtree<Geometry>();

            var x = lowerBoundarySquareCorner.X;
            var y = lowerBoundarySquareCorner.Y;
            int count = 0;
            Console.WriteLine("# of iterations should be: {0}", (upperBoundarySquareCorner.X - x) / squareSize * ((upperBoundarySquareCorner.Y - y) / squareSize));

            // Inclusive bounds also cover the square starting at the upper corner, so a tile edge
            // lying on a grid line yields squares in both neighbouring tiles; the union later
            // merges them.
            while (y <= upperBoundarySquareCorner.Y)
            {
                x = lowerBoundarySquareCorner.X;
                while (x <= upperBoundarySquareCorner.X)
                {
                    var rectangle = new AlignedRectangle(x, y, x + squareSize, y + squareSize);

                    // The envelope query only narrows candidates; the exact Intersects test
                    // decides.
                    if (strTree.Query(rectangle.Geometry.EnvelopeInternal).ToList()
                        .Any(ig => ig.Intersects(rectangle.Geometry)))
                        intersectingSquares.Insert(rectangle.Geometry.EnvelopeInternal, rectangle.Geometry);

                    x += squareSize;
                    count++;
                    Console.WriteLine("Iteration {0}, [{1}; {2}]", count, x, y);
                }

                y += squareSize;
            }

            // When no square intersects, the union result is not simplified and null is returned
            // so the caller skips this tile.
            var result = CreateUnion(intersectingSquares.QueryAll());
            if (result != null) return TopologyPreservingSimplifier.Simplify(result, 0d);
            return null;
        }

        /// <summary>
        /// Splits into quadrants recursively until each piece is at most maxArea. Example: a 128 km
        /// square with a 1,024 km² limit gives 16 tiles of 32 km.
        /// </summary>
        private static IEnumerable<Envelope> SubdivideEnvelope(Envelope envelope, double maxArea)
        {
            if (envelope.Area <= maxArea)
            {
                yield return envelope;
            }
            else
            {
                var subdivisions = SubdivideEnvelope(new Envelope(envelope.MinX, envelope.MinX + envelope.Width / 2,
                    envelope.MinY, envelope.MinY + envelope.Height / 2), maxArea).Concat(
                    SubdivideEnvelope(new Envelope(envelope.MinX, envelope.MinX + envelope.Width / 2,
                        envelope.MinY + envelope.Height / 2,
                        envelope.MaxY), maxArea)).Concat(
                    SubdivideEnvelope(new Envelope(envelope.MinX + envelope.Width / 2, envelope.MaxX, envelope.MinY,
                        envelope.MinY + envelope.Height / 2), maxArea)).Concat(
                    SubdivideEnvelope(new Envelope(envelope.MinX + envelope.Width / 2, envelope.MaxX,
                        envelope.MinY + envelope.Height / 2, envelope.MaxY), maxArea));

                foreach (var subdivision in subdivisions) yield return subdivision;
            }
        }

        private static Geometry CreateUnion(IEnumerable<Geometry> simplifiedGeometries)
        {
            return CascadedPolygonUnion.Union(simplifiedGeometries.ToArray());
        }
    }
}
