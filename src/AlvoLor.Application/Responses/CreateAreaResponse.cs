/*
 * Result of creating an area: the area's Guid and request status.
 */
namespace AlvoLor.Application.Responses;

public class CreateAreaResponse
{
    public Guid AreaId { get; set; }
    public AreaRequestStatusEnum Status { get; set; }
}
