/*
 * Holds a case reply: chosen actions, an optional comment, and validity in days.
 */
namespace AlvoLor.Application.Requests;

public class CaseReplyRequest
{
    public List<string> Action { get; set; } = [];
    public string? Comment { get; set; }
    public int ValidDays { get; set; }
}
