namespace AlvoLor.Domain.Common;

/// <summary>
/// The login state shared by every Lk client: the bearer token, when it runs out, and the
/// organization every organization-scoped call is made for.
/// </summary>
public class LkIdentity
{
    public string? Token { get; set; }

    public DateTime TokenExpires { get; set; }

    public string? OrganizationId { get; set; }
}
