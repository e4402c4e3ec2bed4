/*
 * Holds one issue copied from a ProcessingCaseIssue when a LemmyCase is built from a finished
 * case; LemmyDbContext stores it in the CaseIssue table under its case's CaseId.
 */
namespace AlvoLor.Domain.Entities;

/// <summary>
/// An issue of a handled case.
/// </summary>
public class CaseIssue
{
    public CaseIssue(string? errorMessage, string? errorStackTrace, bool includeInEmail)
    {
        ErrorMessage = errorMessage;
        ErrorStackTrace = errorStackTrace;
        IncludeInEmail = includeInEmail;
    }

    public int Id { get; private set; }

    public string? ErrorMessage { get; private set; }

    public string? ErrorStackTrace { get; private set; }

    public bool IncludeInEmail { get; private set; }
}
