/*
 * Reply data for a case: measures, plus a comment and a time kept as strings that default to
 * empty.
 */
namespace AlvoLor.Application.Responses;

public class CaseReplyResponse
{
    public List<string> Measure { get; set; } = [];
    public string Comment { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
}
