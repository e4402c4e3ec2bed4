namespace AlvoLor.Domain.Entities;

/// <summary>
/// A requested area change that waits for Lk's approval: a new or updated area, or a deletion when
/// ShouldDelete is set.
/// </summary>
public class StagingAreaOfInterest
{
    public StagingAreaOfInterest(string name, string filePath, string boundingBoxLocalCrs, string boundingBox3006)
    {
        Name = name;
        FilePath = filePath;
        BoundingBoxLocalCrs = boundingBoxLocalCrs;
        BoundingBox3006 = boundingBox3006;
        CreatedAt = DateTime.UtcNow;
    }

    public int Id { get; private set; }

    public string Name { get; private set; }

    public Guid LkAreaId { get; set; }

    public string FilePath { get; set; }

    public DateTime CreatedAt { get; private set; }

    public string BoundingBoxLocalCrs { get; private set; }

    public string BoundingBox3006 { get; private set; }

    public int? AreaOfInterestId { get; set; }

    public AreaOfInterest? AreaOfInterest { get; set; }

    public bool ShouldDelete { get; set; }

    public void SetAreaOfInterest(AreaOfInterest area)
    {
        AreaOfInterest = area;
        AreaOfInterestId = area.Id;
        LkAreaId = area.LkAreaId;
    }
}
