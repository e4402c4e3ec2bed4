namespace AlvoLor.Domain.Entities;

/// <summary>
/// A case that has been handled, kept with its issues for the e-mail report until it is cleared.
/// </summary>
public class LemmyCase
{
    private LemmyCase()
    {
        CaseNumber = string.Empty;
        Geometry = string.Empty;
    }

    public LemmyCase(ProcessingCase processingCase)
    {
        var lkCase = processingCase.CableOwnerCase;
        CaseNumber = processingCase.CaseNumber;
        CreatedAt = processingCase.CreatedAt;
        ImportedAt = DateTime.UtcNow;
        Matched = processingCase.Recipients.Any(r => r.IsMatched);
        Geometry = (lkCase.CableInquiry ?? lkCase.EmergencyInquiry ?? lkCase.ProjectInquiry
            ?? lkCase.CollaborationInquiry ?? lkCase.PlanningInquiry)?.Geometry ?? string.Empty;
        CaseIssues = processingCase.Issues
            .Select(i => new CaseIssue(i.ErrorMessage, i.ErrorStackTrace, i.IncludeInEmail))
            .ToList();
    }

    public int Id { get; private set; }

    public string CaseNumber { get; private set; }

    /// <summary>
    /// When Lk created the case; the newest one tells where the next fetch resumes.
    /// </summary>
    public DateTime CreatedAt { get; private set; }

    public DateTime ImportedAt { get; private set; }

    public bool Matched { get; private set; }

    public string Geometry { get; private set; }

    public List<CaseIssue> CaseIssues { get; private set; } = [];
}
