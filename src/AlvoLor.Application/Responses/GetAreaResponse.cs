/*
 * Area data whose Id, geometry and type are all kept as strings. GetLkAreaId turns the Id into a
 * Guid.
 */
namespace AlvoLor.Application.Responses;

public class GetAreaResponse
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Geometry { get; set; } = string.Empty;
    public string AreaType { get; set; } = string.Empty;

    public Guid GetLkAreaId()
    {
        // A null or empty Id yields Guid.Empty, while a non-empty Id that isn't a valid Guid makes
        // Guid.Parse throw FormatException.
        return !string.IsNullOrEmpty(Id) ? Guid.Parse(Id) : Guid.Empty;
    }
}
