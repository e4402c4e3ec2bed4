/*
 * Input for creating a named area from geometries, with an optional list of recipients.
 */
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Requests;

public class CreateAreaRequest
{
    public string? Name { get; set; }

    public IList<Geometry>? Geometries { get; set; }

    /// <summary>
    /// Starts as an empty list, not null, when the caller doesn't assign it.
    /// </summary>
    public IList<LkRecipientRequest>? Recipients { get; set; } = new List<LkRecipientRequest>();

    public CreateAreaRequest(string name, IList<Geometry> geometries)
    {
        Name = name;
        Geometries = geometries;
    }
}
