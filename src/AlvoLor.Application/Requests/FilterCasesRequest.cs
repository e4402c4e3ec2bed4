/*
 * Filter input for listing cases; From defaults to an empty string.
 */
namespace AlvoLor.Application.Requests;

public class FilterCasesRequest
{
    public string From { get; init; } = string.Empty;
}
