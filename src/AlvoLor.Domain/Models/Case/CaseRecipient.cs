namespace AlvoLor.Domain.Models.Case;

/// <summary>
/// Id is the recipient's Guid as text.
/// </summary>
public class CaseRecipient
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}
