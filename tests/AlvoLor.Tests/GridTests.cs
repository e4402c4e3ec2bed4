/*
 * Checks the Grid converters: covering geometries with whole grid squares, GeoJSON to geometries
 * and features and back, refusing null coordinates, and turning lists of grid cell names into
 * polygons. The sample line runs from (2500, 2500) to (3500, 2600), in metres.
 */
using Grid;
using NetTopologySuite.Geometries;

namespace AlvoLor.Tests;

public class GridTests
{
    private const string FeatureCollection =
        "{\"type\":\"FeatureCollection\",\"features\":[{\"type\":\"Feature\",\"properties\":{\"name\":\"cable\"}," +
        "\"geometry\":{\"type\":\"LineString\",\"coordinates\": [[2500.0, 2500.0], [3500.0, 2600.0]]}}]}";

    [Fact]
    public void ConvertToSquares_CoversTheGeometriesWithWholeGridSquares()
    {
        var line = GeoJsonConverter.ConvertToGeometry("{\"type\":\"LineString\",\"coordinates\": [[2500.0, 2500.0], [3500.0, 2600.0]]}");

        // With 1000 m squares the line touches the cells x 2000-3000 and x 3000-4000, both in row
        // y 2000-3000. That gives two squares, 2,000,000 m² together, with the envelope asserted
        // below.
        var squares = GeoJsonConverter.ConvertToSquares([line], threads: 2, squareSize: 1000);

        Assert.Equal(2_000_000, squares.Area, 3);
        Assert.Equal(new Envelope(2000, 4000, 2000, 3000), squares.EnvelopeInternal);
        Assert.Throws<ArgumentOutOfRangeException>(() => GeoJsonConverter.ConvertToSquares([line], threads: 2, squareSize: 5));
    }

    [Fact]
    public void ConvertToFeatureCollection_WithToSquaresGivesOneFeatureOfSquares()
    {
        var plain = GeoJsonConverter.ConvertToFeatureCollection(FeatureCollection);
        // toSquares gives one feature, covered by the same two squares. The plain call keeps the
        // feature as read, with its line and attributes.
        var squared = GeoJsonConverter.ConvertToFeatureCollection(FeatureCollection, toSquares: true);

        Assert.Equal("cable", plain[0].Attributes["name"]);
        Assert.IsType<LineString>(plain[0].Geometry);
        var feature = Assert.Single(squared);
        Assert.Equal(2_000_000, feature.Geometry.Area, 3);
    }

    [Fact]
    public void GeoJsonConversions_RoundTripAndRejectNullCoordinates()
    {
        var polygon = new GeometryFactory().ToGeometry(new Envelope(0, 10, 0, 5));

        var geoJson = GeoJsonConverter.ConvertToGeoJson(polygon);
        // A feature built from the polygon, given a kind attribute, written as GeoJSON and read
        // back.
        var feature = GeoJsonConverter.ConvertToFeature(GeoJsonConverter.ToGeoJson(
            GeoJsonConverter.CreateFeature(polygon), [new("kind", "area")]));

        Assert.True(polygon.EqualsTopologically(GeoJsonConverter.ConvertToGeometry(geoJson)));
        Assert.True(polygon.EqualsTopologically(feature.Geometry));
        Assert.Equal("area", feature.Attributes["kind"]);
        // A null coordinate is refused in a point, in a line, and in JSON spread over several
        // lines with spaces.
        Assert.Throws<FormatException>(() =>
            GeoJsonConverter.ConvertToGeometry("{\"type\":\"Point\",\"coordinates\": [1.0, null]}"));
        Assert.Throws<FormatException>(() =>
            GeoJsonConverter.ConvertToGeometry("{\"type\":\"LineString\",\"coordinates\":[[1.0,2.0],[3.0,null]]}"));
        Assert.Throws<FormatException>(() =>
            GeoJsonConverter.ConvertToGeometry("{\"type\": \"Point\",\n \"coordinates\": [\n  1.0,\n  null\n ]\n}"));
        // The text [null] inside a property value is not taken for a null coordinate.
        var nullInAProperty = GeoJsonConverter.ConvertToFeature("{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\"," +
            "\"coordinates\": [1.0, 2.0]},\"properties\":{\"remark\":\"voltage [null]\"}}");
        Assert.Equal(new Coordinate(1, 2), nullInAProperty.Geometry.Coordinate);
    }

    [Fact]
    public void GeometryConverter_TurnsGridCellsIntoShrunkenPolygons()
    {
        // Cell x_y covers x*1000 to (x+1)*1000 on each axis, and each non-empty list becomes one
        // polygon. Cells 1_1 and 2_1 span 1000-3000 by 1000-2000, and 100 m shrunk off each side
        // gives 1100-2900 by 1100-1900. The empty list gives no polygon.
        var polygons = GeometryConverter.FromGridToIPolygon([["1_1", "2_1"], [], ["5_5"]]);

        Assert.Equal(2, polygons.Count);
        Assert.Equal(new Envelope(1100, 2900, 1100, 1900), polygons[0].EnvelopeInternal);
        Assert.Equal(new Envelope(5100, 5900, 5100, 5900), polygons[1].EnvelopeInternal);
    }
}
