namespace AlvoLor.Infrastructure.Common.Lk;

/// <summary>
/// Member order fixes the underlying values (NotAnswered is 0), so NotAnswered is also the default.
/// Reordering changes them.
/// </summary>
public enum AreaOfInterestChangeRequestEnum
{
    ///<summary>Default – no response logged yet</summary>
    NotAnswered,

    ///<summary>Request accepted / confirmed</summary>
    Approved,

    ///<summary>Request declined</summary>
    Rejected,

    ///<summary>Marked as "not applicable"</summary>
    NotApplicable
}
