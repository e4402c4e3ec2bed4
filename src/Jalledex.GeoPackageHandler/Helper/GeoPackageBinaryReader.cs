using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System.Buffers.Binary;
using System.IO;

namespace Jalledex.GeoPackageHandler.Helper;

public class GeoPackageBinaryReader
{
    private readonly WKBReader _wkbReader;

    public GeoPackageBinaryReader(NtsGeometryServices? services = null)
    {
        _wkbReader = new WKBReader(services ?? NtsGeometryServices.Instance);
    }

    /// <summary>
    /// Returns null when the blob is shorter than the 8-byte header or lacks the "GP" magic. The
    /// assigned SRID comes from the header, not from Info.Srid.
    /// </summary>
    public Geometry? Read(byte[] gpkgBlob)
    {
        if (gpkgBlob == null || gpkgBlob.Length < 8) return null;

        using var ms = new MemoryStream(gpkgBlob);
        using var reader = new BinaryReader(ms);

        // GeoPackage header ("GP")
        var magic = reader.ReadBytes(2);
        if (magic[0] != 'G' || magic[1] != 'P')
            return null;

        // Skips the version byte.
        reader.ReadByte();

        var flags = reader.ReadByte();
        // Bit 0 of the flags gives the header's byte order: 0 is big-endian.
        var srid = reader.ReadInt32();
        if ((flags & 0x01) == 0)
            srid = BinaryPrimitives.ReverseEndianness(srid);

        // Bits 1 to 3 of the flags give the envelope type. Types above 4 are treated as having no
        // envelope, so the WKB offset would then be wrong.
        var envelopeType = (flags >> 1) & 0x07;
        var envelopeSize = envelopeType switch
        {
            0 => 0,
            1 => 32, // 4 doubles
            2 => 48, // minX, maxX, minY, maxY, minZ, maxZ
            3 => 48, // min/max M
            4 => 64, // full 4D
            _ => 0
        };

        if (envelopeSize > 0)
            reader.ReadBytes(envelopeSize);

        var wkbStart = (int)ms.Position;
        var wkbLength = (int)(gpkgBlob.Length - wkbStart);

        var wkb = reader.ReadBytes(wkbLength);

        var geom = _wkbReader.Read(wkb);
        if (geom != null)
            geom.SRID = srid;

        return geom;
    }

    /// <summary>
    /// Returns only the X/Y bounds, read from the first four doubles in the byte order that the
    /// flags give.
    /// </summary>
    public Envelope? ReadEnvelope(byte[] gpkgBlob)
    {
        if (gpkgBlob == null || gpkgBlob.Length < 8) return null;

        using var ms = new MemoryStream(gpkgBlob);
        using var reader = new BinaryReader(ms);

        var magic = reader.ReadBytes(2);
        if (magic[0] != 'G' || magic[1] != 'P')
            return null;

        reader.ReadByte();
        var flags = reader.ReadByte();
        var _ = reader.ReadInt32(); // SRID

        var envelopeType = (flags >> 1) & 0x07;
        if (envelopeType == 0)
            return null;

        // Assume XY envelope only (common case)
        double ReadDouble() => (flags & 0x01) == 0
            ? BitConverter.Int64BitsToDouble(BinaryPrimitives.ReverseEndianness(reader.ReadInt64()))
            : reader.ReadDouble();
        var minX = ReadDouble();
        var maxX = ReadDouble();
        var minY = ReadDouble();
        var maxY = ReadDouble();

        return new Envelope(minX, maxX, minY, maxY);
    }
}
