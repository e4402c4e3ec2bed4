/*
 * Maps the Lk change-request answer onto the domain's AreaApprovalStatus, with an optional
 * deletion flag.
 */
using AlvoLor.Domain.Enums;

namespace AlvoLor.Infrastructure.Common.Lk;

public static class AreaOfInterestChangeRequestEnumExtensions
{
    /// <summary>
    /// The flag changes only Approved and Rejected, e.g. Rejected with true gives DeleteRejected;
    /// any value outside the four members, such as a cast integer, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static AreaApprovalStatus ToLocalStatus(this AreaOfInterestChangeRequestEnum status,
        bool actionToDelete = false) =>
        status switch
        {
            AreaOfInterestChangeRequestEnum.NotAnswered => AreaApprovalStatus.NotAnswered,
            AreaOfInterestChangeRequestEnum.Approved => actionToDelete
                ? AreaApprovalStatus.DeleteApproved
                : AreaApprovalStatus.Approved,
            AreaOfInterestChangeRequestEnum.Rejected => actionToDelete
                ? AreaApprovalStatus.DeleteRejected
                : AreaApprovalStatus.Rejected,
            AreaOfInterestChangeRequestEnum.NotApplicable => AreaApprovalStatus.NotApplicable,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
}
