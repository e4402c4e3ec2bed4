namespace AlvoLor.Domain.Entities;

/// <summary>
/// A problem met while answering a case; IncludeInEmail puts it in the e-mail report.
/// </summary>
public class ProcessingCaseIssue
{
    public ProcessingCaseIssue(string errorMessage, string errorStackTrace, bool includeInEmail)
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
