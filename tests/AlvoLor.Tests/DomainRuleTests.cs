/*
 * Checks two domain rules: how LamCoordinateSystem parses and compares systems, and how Lk's
 * answer to an area change maps onto the local approval status.
 */
using AlvoLor.Domain.Enums;
using AlvoLor.Domain.Exceptions;
using AlvoLor.Domain.Models;
using AlvoLor.Infrastructure.Common.Lk;

namespace AlvoLor.Tests;

public class DomainRuleTests
{
    [Fact]
    public void LamCoordinateSystem_ParsesEpsgNamesAndCodesAndIsEqualByValue()
    {
        // Equality is by value, so the static SWEREF99TM, the string form and the numeric form of
        // code 3006 are all equal.
        Assert.Equal(LamCoordinateSystem.SWEREF99TM, new LamCoordinateSystem("EPSG:3006"));
        Assert.Equal(new LamCoordinateSystem(3006), new LamCoordinateSystem("3006"));
        Assert.Equal(3011, new LamCoordinateSystem("epsg:3011").Epsg);
        Assert.NotEqual(LamCoordinateSystem.SWEREF99TM, new LamCoordinateSystem("EPSG:3011"));
        // Only EPSG codes parse here. A system name, which the transformer's
        // IsCoordinateSystemSupported accepts, throws, and so does another authority.
        Assert.Throws<InvalidCoordinateSystemException>(() => new LamCoordinateSystem("SWEREF99 TM"));
        Assert.Throws<InvalidCoordinateSystemException>(() => new LamCoordinateSystem("ESRI:3006"));
    }

    [Fact]
    public void ToLocalStatus_MapsLkAnswersOntoTheStatesTheApprovalHandlerActsOn()
    {
        Assert.Equal(AreaApprovalStatus.StillWaitingForAnswer, AreaOfInterestChangeRequestEnum.NotAnswered.ToLocalStatus());
        Assert.Equal(AreaApprovalStatus.Approved, AreaOfInterestChangeRequestEnum.Approved.ToLocalStatus());
        Assert.Equal(AreaApprovalStatus.Rejected, AreaOfInterestChangeRequestEnum.Rejected.ToLocalStatus());
        // With actionToDelete, Approved means the area is to be deleted and Rejected that the
        // deletion is refused. NotApplicable stays as it is.
        Assert.Equal(AreaApprovalStatus.Deletion, AreaOfInterestChangeRequestEnum.Approved.ToLocalStatus(actionToDelete: true));
        Assert.Equal(AreaApprovalStatus.DeleteRejected, AreaOfInterestChangeRequestEnum.Rejected.ToLocalStatus(actionToDelete: true));
        Assert.Equal(AreaApprovalStatus.NotApplicable, AreaOfInterestChangeRequestEnum.NotApplicable.ToLocalStatus(actionToDelete: true));
    }
}
