/*
 * Checks GeoTransformer, built on a CoordinateSystemRepository whose options here hold only an
 * optional file of extra system definitions. The tests cover which names and codes it recognises,
 * a round trip from SWEREF 99 TM to WGS 84 and back, detecting and swapping axes, and systems
 * added from a file. Transformer() without a path gives the built-in systems alone.
 */
using AlvoLor.Domain.Exceptions;
using AlvoLor.Domain.Models;
using CoordinateTransformer.Impl;
using CoordinateTransformer.Options;
using Microsoft.Extensions.Options;
using NetTopologySuite.Geometries;

namespace AlvoLor.Tests;

public class CoordinateTransformerTests
{
    /// <summary>
    /// Each test gets a fresh transformer. A path makes the repository also load the definitions in
    /// that file, as the last test shows.
    /// </summary>
    private static GeoTransformer Transformer(string? definitionsFile = null) =>
        new(new CoordinateSystemRepository(Options.Create(new CoordinateSystemOptions { CoordinateSystemDefinitionsFilePath = definitionsFile })));

    [Fact]
    public void IsCoordinateSystemSupported_KnowsWgs84AndTheSwerefSystems()
    {
        var transformer = Transformer();

        // Accepted: EPSG codes with or without the prefix, a lowercase prefix, and the name of
        // SWEREF 99 TM.
        Assert.All(new[] { "EPSG:4326", "EPSG:3006", "3006", "epsg:3011", "EPSG:3018", "SWEREF99 TM" },
            system => Assert.True(transformer.IsCoordinateSystemSupported(system), system));
        // Refused: EPSG codes outside the known set (2400, 3019), an empty string and a partial
        // name.
        Assert.All(new[] { "EPSG:2400", "3019", "", "SWEREF" },
            system => Assert.False(transformer.IsCoordinateSystemSupported(system), system));
    }

    [Fact]
    public void ConvertGeometryToCoordinateSystem_TransformsFromSweref99TmToWgs84AndBack()
    {
        var transformer = Transformer();
        // SWEREF 99 TM easting and northing, in metres.
        var stockholm = new Point(674032, 6580822);

        var wgs84 = transformer.ConvertGeometryToCoordinateSystem(stockholm, LamCoordinateSystem.SWEREF99TM, new LamCoordinateSystem(4326));
        var back = transformer.ConvertGeometryToCoordinateSystem(wgs84, new LamCoordinateSystem("EPSG:4326"), LamCoordinateSystem.SWEREF99TM);

        // Degrees are compared to five decimals, about a metre on the ground, and metres after the
        // round trip to one decimal.
        Assert.Equal(18.05919, wgs84.Coordinate.X, 5);
        Assert.Equal(59.33023, wgs84.Coordinate.Y, 5);
        Assert.Equal(674032, back.Coordinate.X, 1);
        Assert.Equal(6580822, back.Coordinate.Y, 1);
        // The input point keeps its coordinates, so the conversion gives a new geometry.
        Assert.Equal(674032, stockholm.X);
    }

    [Fact]
    public void SwapXyIfNeeded_SwapsAxesThatAreTheWrongWayRound()
    {
        var transformer = Transformer();
        // Northing in X and easting in Y.
        var swapped = new Point(6580822, 674032);

        Assert.True(transformer.HasSwapXyAxis(swapped));
        Assert.False(transformer.HasSwapXyAxis(transformer.SwapXyIfNeeded(swapped)));
        // Unlike the conversion, SwapXyIfNeeded changes the point it is given: after the call, X
        // holds the easting.
        Assert.Equal(674032, swapped.X);
    }

    [Fact]
    public void CoordinateSystemDefinitions_AFileAddsSystems()
    {
        var file = Path.GetTempFileName();
        // One WKT definition named Local grid, with LOCAL 1 as its authority and code.
        File.WriteAllText(file, "GEOGCS[\"Local grid\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]]," +
            "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433],AUTHORITY[\"LOCAL\",\"1\"]]\n");

        var transformer = Transformer(file);

        // A system from the file is found both by authority:code and by its name.
        Assert.True(transformer.IsCoordinateSystemSupported("LOCAL:1"));
        Assert.True(transformer.IsCoordinateSystemSupported("Local grid"));
        // Adding a file leaves other unknown codes unusable: converting from EPSG:3019 throws.
        Assert.Throws<UnknownCoordinateSystemException>(() =>
            transformer.ConvertGeometryToCoordinateSystem(new Point(1, 2), new LamCoordinateSystem(3019), LamCoordinateSystem.SWEREF99TM));
    }
}
