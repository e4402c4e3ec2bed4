/*
 * Result of an area update, carrying only the request status.
 */
namespace AlvoLor.Application.Responses;

public class UpdateAreaResponse
{
    public AreaRequestStatusEnum Status { get; set; } 
}
