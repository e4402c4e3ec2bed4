using AlvoLor.Domain.Models.Case;

namespace AlvoLor.Domain.Entities;

/// <summary>
/// A case being answered. It is stored with the case itself, so a case that fails midway is
/// picked up again, as the same case, on the next run.
/// </summary>
public class ProcessingCase
{
    private ProcessingCase()
    {
        CaseNumber = string.Empty;
        CableOwnerCase = new CableOwnerCase();
    }

    public ProcessingCase(CableOwnerCase cableOwnerCase)
    {
        CaseNumber = cableOwnerCase.CaseNumber;
        CreatedAt = cableOwnerCase.Created;
        ImportedAt = DateTime.UtcNow;
        CableOwnerCase = cableOwnerCase;
        Recipients = cableOwnerCase.Recipients
            .Select(r => new ProcessingCaseRecipient(Guid.Parse(r.Recipient.Id)))
            .ToList();
    }

    public int Id { get; private set; }

    public string CaseNumber { get; private set; }

    public DateTime CreatedAt { get; private set; }

    public DateTime ImportedAt { get; private set; }

    public CableOwnerCase CableOwnerCase { get; private set; }

    public List<ProcessingCaseRecipient> Recipients { get; private set; } = [];

    public List<ProcessingCaseIssue> Issues { get; private set; } = [];

    public void AddIssue(string message, string stackTrace, bool includeInEmail)
    {
        Issues.Add(new ProcessingCaseIssue(message, stackTrace, includeInEmail));
    }
}
