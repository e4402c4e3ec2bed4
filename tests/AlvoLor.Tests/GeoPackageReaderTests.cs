/*
 * Reads the sample GeoPackage through GeoPackageReader and GeoPackageReaderWithFeatures. The tests
 * cover geometries found by view envelope, by id and by intersection, features with their
 * attribute values, and refusing a file with no feature tables. Tests that change the file first
 * copy it to a new temporary folder and then edit the copy with SQL through LamService.Query, so
 * the shared file stays as built.
 */
using Jalledex.GeoPackageHandler;
using NetTopologySuite.Geometries;

namespace AlvoLor.Tests;

/// <summary>
/// On tests/data/cable-area.gpkg (made with ogr2ogr): a substation polygon (fid 1) and a cable line
/// (fid 2) in SWEREF 99 TM.
/// </summary>
public class GeoPackageReaderTests
{
    private static readonly string File = Path.Combine(AppContext.BaseDirectory, "data", "cable-area.gpkg");
    private static readonly GeometryFactory Factory = new();

    [Fact]
    public void Reader_FindsGeometriesInViewByIdAndByIntersection()
    {
        using var reader = GeoPackageReader.Open(File, enablePool: false);
        // Ten-metre buffers: one around a point on the substation, one far from both features.
        var nearSubstation = Factory.CreatePoint(new Coordinate(674500, 6579400)).Buffer(10);
        var farAway = Factory.CreatePoint(new Coordinate(500000, 6400000)).Buffer(10);

        Assert.Equal(2, reader.GetGeometriesInView(reader.GetExtents()).Count);
        // The NTS Envelope takes minX, maxX, minY, maxY; this view holds the substation alone.
        Assert.Single(reader.GetGeometriesInView(new Envelope(674000, 674900, 6579000, 6579300)));
        Assert.Equal(new[] { 1u, 2u }, reader.GetObjectIDsInView(reader.GetExtents()).Order());
        Assert.IsType<LineString>(reader.GetGeometryById(2));
        // An id with no row gives null rather than throwing.
        Assert.Null(reader.GetGeometryById(3));
        Assert.IsType<Polygon>(Assert.Single(reader.GetIntersectingGeometries(nearSubstation)));
        Assert.Empty(reader.GetIntersectingGeometries(farAway));
        // Gives a geometry that any of the shapes hits, and null when none of them hits one.
        Assert.IsType<Polygon>(reader.GetFirstIntersectingGeometry([farAway, nearSubstation]));
        Assert.Null(reader.GetFirstIntersectingGeometry([farAway]));
    }

    [Fact]
    public void Reader_WithoutExtensionsTableOrHeaderEnvelopes_FindsOnlyTheGeometriesInView()
    {
        // No gpkg_extensions table and no R-tree triggers, and the blobs' headers without envelopes.
        var plain = Path.Combine(Directory.CreateTempSubdirectory().FullName, "plain.gpkg");
        System.IO.File.Copy(File, plain);
        LamService.Query(plain, "DROP TABLE gpkg_extensions; DROP TRIGGER rtree_cable_area_geom_update1; DROP TRIGGER rtree_cable_area_geom_update2; " +
            "DROP TRIGGER rtree_cable_area_geom_update3; DROP TRIGGER rtree_cable_area_geom_update4");
        foreach (var row in LamService.Query(plain, "SELECT fid, geom FROM cable_area"))
        {
            var blob = (byte[])row[1];
            // Uses the GeoPackage binary header: bytes 0-2 are the magic and version, byte 3 the
            // flags, whose bits 1-3 give the envelope type, and bytes 4-7 the SRS id. Clearing
            // those bits and dropping bytes 8-39 removes a 32-byte XY envelope, which the cut
            // takes each blob to carry.
            byte[] withoutEnvelope = [.. blob[..3], (byte)(blob[3] & ~0x0E), .. blob[4..8], .. blob[40..]];
            LamService.Query(plain, "UPDATE cable_area SET geom = @geom WHERE fid = @fid", ("@geom", withoutEnvelope), ("@fid", row[0]));
        }

        using var reader = GeoPackageReader.Open(plain, enablePool: false);
        var substationView = new Envelope(674000, 674900, 6579000, 6579300);

        // With no R-tree triggers and no header envelopes, the view still gives only the
        // substation and leaves out the cable line.
        Assert.Equal([1u], reader.GetObjectIDsInView(substationView));
        Assert.IsType<Polygon>(Assert.Single(reader.GetGeometriesInView(substationView)));
    }

    [Fact]
    public void ReaderWithFeatures_GivesTheFeaturesWithTheirAttributes()
    {
        using var reader = GeoPackageReaderWithFeatures.Open(File);
        // Starts on the substation, runs east and then north, and the test expects it to hit both
        // features.
        var acrossBoth = Factory.CreateLineString([new Coordinate(674500, 6579400), new Coordinate(675500, 6579400), new Coordinate(675500, 6580000)]);

        var cable = reader.GetFeature(2)!;
        var hit = reader.GetIntersectingFeatures(acrossBoth);

        Assert.Equal("cable", cable.Attributes["name"]);
        // Attribute values keep their column types, so voltage comes back as a double.
        Assert.Equal(0.4, cable.Attributes["voltage"]);
        Assert.Equal(["cable", "substation"], hit.Select(f => (string)f.Attributes["name"]).Order());
    }

    [Fact]
    public void Open_RefusesAFileWithoutFeatureTables()
    {
        var attributesOnly = Path.Combine(Directory.CreateTempSubdirectory().FullName, "attributes-only.gpkg");
        System.IO.File.Copy(File, attributesOnly);
        // Marking every table as attributes leaves the file with no feature table.
        LamService.Query(attributesOnly, "UPDATE gpkg_contents SET data_type = 'attributes'");

        var refused = Assert.Throws<InvalidOperationException>(() => GeoPackageReader.Open(attributesOnly, enablePool: false));
        Assert.Equal("No feature tables found in GeoPackage", refused.Message);
    }
}
