/*
 * Input for replacing an existing area's geometries, addressed by its Guid.
 */
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Requests;

public class UpdateAreaRequest
{
    public Guid AreaId { get; set; }
    public IList<Geometry>? Geometries { get; set; }

    /// <summary>
    /// The lkAreaId argument is stored as AreaId.
    /// </summary>
    public UpdateAreaRequest(Guid lkAreaId, IList<Geometry> geometries)
    {
        AreaId = lkAreaId;
        Geometries = geometries;
    }
}
