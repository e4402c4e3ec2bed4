namespace AlvoLor.Domain.Entities;

/// <summary>
/// How far the answer to one recipient of a case has come.
/// </summary>
public class ProcessingCaseRecipient
{
    public ProcessingCaseRecipient(Guid recipientId)
    {
        RecipientId = recipientId;
    }

    public int Id { get; private set; }

    public Guid RecipientId { get; private set; }

    public bool IsTaken { get; private set; }

    public bool IsAnswered { get; private set; }

    public bool IsMatched { get; private set; }

    public bool HasIssues { get; private set; }

    public bool IsChecked { get; private set; }

    /// <summary>
    /// The comma-separated names of the recipient's areas that the case hits.
    /// </summary>
    public string? MatchedAreaName { get; private set; }

    public void MarkAsTaken() => IsTaken = true;

    public void MarkAsUntaken() => IsTaken = false;

    public void MarkAsAnswered() => IsAnswered = true;

    public void MarkAsChecked() => IsChecked = true;

    public void MarkAsHasIssues() => HasIssues = true;

    public void MarkAsMatched(string areaName)
    {
        IsMatched = true;
        MatchedAreaName = MatchedAreaName is null ? areaName : $"{MatchedAreaName},{areaName}";
    }
}
