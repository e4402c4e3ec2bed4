using AlvoLor.Domain.Exceptions;

namespace AlvoLor.Domain.Models;

/// <summary>
/// A coordinate system named by its EPSG code. Equal by value, so "EPSG:3006", "3006" and 3006 are
/// the same system.
/// </summary>
public record LamCoordinateSystem
{
    public static readonly LamCoordinateSystem SWEREF99TM = new(3006);

    public LamCoordinateSystem(int epsg)
    {
        Epsg = epsg;
    }

    /// <summary>
    /// Accepts "EPSG:code" (any case) or a bare code; anything else throws
    /// InvalidCoordinateSystemException.
    /// </summary>
    public LamCoordinateSystem(string coordinateSystem)
    {
        var code = coordinateSystem.Trim();
        if (code.StartsWith("EPSG:", StringComparison.OrdinalIgnoreCase))
        {
            code = code["EPSG:".Length..];
        }

        if (!int.TryParse(code, out var epsg))
        {
            throw new InvalidCoordinateSystemException(
                $"Coordinate system '{coordinateSystem}' isn't on the form EPSG:[code] or [code].");
        }

        Epsg = epsg;
    }

    public int Epsg { get; }
}
