/*
 * Identifies an area lookup by name, which defaults to empty.
 */
namespace AlvoLor.Application.Requests;

public class GetAreaRequest
{
    public string AreaName { get; set; } = string.Empty;
}
