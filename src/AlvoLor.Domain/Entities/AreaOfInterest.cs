namespace AlvoLor.Domain.Entities;

/// <summary>
/// An area of the owner that Lk has accepted; FilePath is its GeoPackage in the production folder.
/// </summary>
public class AreaOfInterest
{
    public AreaOfInterest(Guid lkAreaId, string name, string filePath, string? boundingBoxLocalCrs, string? boundingBox3006)
    {
        LkAreaId = lkAreaId;
        Name = name;
        FilePath = filePath;
        BoundingBoxLocalCrs = boundingBoxLocalCrs;
        BoundingBox3006 = boundingBox3006;
        CreatedAt = DateTime.UtcNow;
        UpdatedAt = CreatedAt;
    }

    public int Id { get; private set; }

    public string Name { get; private set; }

    public Guid LkAreaId { get; private set; }

    public string FilePath { get; set; }

    public DateTime CreatedAt { get; private set; }

    public DateTime UpdatedAt { get; set; }

    public string? BoundingBoxLocalCrs { get; set; }

    public string? BoundingBox3006 { get; set; }
}
