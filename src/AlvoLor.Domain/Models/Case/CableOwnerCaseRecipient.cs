namespace AlvoLor.Domain.Models.Case;

/// <summary>
/// A recipient of a case and the comma-separated names of its areas that the case hits.
/// </summary>
public class CableOwnerCaseRecipient
{
    public CaseRecipient Recipient { get; set; } = new();

    public string AreaNames { get; set; } = string.Empty;
}
