namespace AlvoLor.Domain.Models.Case;

/// <summary>
/// A cable-owner case as the Lk API returns it. Only the inquiry that matches Type carries the
/// case geometry.
/// </summary>
public class CableOwnerCase
{
    public string CaseNumber { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    public string AreaType { get; set; } = string.Empty;

    public DateTime Created { get; set; }

    public CaseInquiry? CableInquiry { get; set; }

    public CaseInquiry? CollaborationInquiry { get; set; }

    public CaseInquiry? EmergencyInquiry { get; set; }

    public CaseInquiry? PlanningInquiry { get; set; }

    public CaseInquiry? ProjectInquiry { get; set; }

    public List<CableOwnerCaseRecipient> Recipients { get; set; } = [];
}
