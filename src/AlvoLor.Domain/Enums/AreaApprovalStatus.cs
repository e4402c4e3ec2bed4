namespace AlvoLor.Domain.Enums;

/// <summary>
/// The local state of a requested area change. StillWaitingForAnswer and Deletion are the names the
/// approval handler uses for NotAnswered and DeleteApproved.
/// </summary>
public enum AreaApprovalStatus
{
    NotAnswered,
    Approved,
    Rejected,
    DeleteApproved,
    DeleteRejected,
    NotApplicable,
    StillWaitingForAnswer = NotAnswered,
    Deletion = DeleteApproved
}
