/*
 * Pairs a recipient Guid with a purpose string, both set through the constructor.
 */
namespace AlvoLor.Application.Requests;

public class LkRecipientRequest
{
    public Guid RecipientId { get; set; }
    public string Purpose { get; set; }

    public LkRecipientRequest(Guid recipientId, string purpose)
    {
        RecipientId = recipientId;
        Purpose = purpose;
    }
}
