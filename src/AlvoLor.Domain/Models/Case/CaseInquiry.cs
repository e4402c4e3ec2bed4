namespace AlvoLor.Domain.Models.Case;

/// <summary>
/// The inquiry of a case; Geometry is a GeoJSON FeatureCollection in SWEREF 99 TM.
/// </summary>
public class CaseInquiry
{
    public string? Geometry { get; set; }
}
