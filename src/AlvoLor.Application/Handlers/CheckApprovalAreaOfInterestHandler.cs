using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AlvoLor.Application.Handlers;

public class CheckApprovalAreaOfInterestHandler(
    ILogger<CheckApprovalAreaOfInterestHandler> logger,
    IDateTimeProvider dateTimeProvider,
    IGisFilesManagement gisFilesManagement,
    IOptions<LamSettings> lamSettings,
    ISolveRexAreaClient areaClient,
    ICommandContext dbContext,
    IAreaSwapApprovedService areaSwapApprovedService,
    IAreaOfInterestRepository areaOfInterestRepository,
    IStagingAreaOfInterestRepository stagingAreaRepository)
    : ICheckApprovalAreaOfInterestHandler
{
    private readonly LamSettings _lamSettings = lamSettings.Value;

    /// <summary>
    /// Checks the approval status of areas of interest in the staging environment.
    /// If approved, processes the swap.
    /// If rejected, removes the staging area from the database.
    /// </summary>
    public async Task<int> Handle(CancellationToken cancellationToken)
    {
        // Every change in this run shares one transaction, so nothing is committed until all
        // staging areas have been handled; an exception from any area discards the work already
        // done for earlier ones.
        var transactionId = await dbContext.BeginLemmyTransaction(cancellationToken);
        //get all the aois that needs approval checked
        var stagingAreas = await stagingAreaRepository.GetAllAsync(cancellationToken);

        // Counts only areas that got a definite answer; areas still waiting are left out of the
        // returned number.
        var answersGiven = 0;

        //for each check all the approvals. if yes send approval
        foreach (var stagingAreaOfInterest in stagingAreas)
        {
            var approvalStatus = await areaClient.CheckForApproval(stagingAreaOfInterest, cancellationToken);

            switch (approvalStatus)
            {
                //For status with no answer, there is nothing to do and needs to
                // wait for the next cycle
                case AreaApprovalStatus.StillWaitingForAnswer:
                    logger.LogDebug("There is no Approval information for staging area {StagingAreaName}", stagingAreaOfInterest.Name);
                    // The area stays in staging and is checked again on the next run.
                    continue;
            }
            
            answersGiven++;
            // Kept apart from the first switch so the counter goes up once for every answered
            // area, whatever that answer is.
            switch (approvalStatus)
            {
                //for status approved
                case AreaApprovalStatus.Approved:
                    // Approved swaps are handled by the injected swap service, not by
                    // AreaSwapHasBeenApproved in this class.
                    await areaSwapApprovedService.Swap(stagingAreaOfInterest, cancellationToken);
                    logger.LogInformation("Area-swap has been approved for area {StagingAreaName}",
                        stagingAreaOfInterest.Name);
                    continue;
                
                case AreaApprovalStatus.Deletion:
                    await AreaDeletionHasBeenApproved(stagingAreaOfInterest, cancellationToken);
                    logger.LogInformation("Area-deletion has been approved for area {StagingAreaName}",
                        stagingAreaOfInterest.Name);
                    continue;

                //for status rejected
                case AreaApprovalStatus.Rejected:
                    await AreaSwapHasBeenRejected(stagingAreaOfInterest, cancellationToken);
                    // Unlike the other cases this one breaks, so no rejection is logged at
                    // information level; only the debug lines inside the helper are written.
                    break;

                // Any other status is treated as a rejection. This covers a rejected deletion as
                // well, and the log line says which kind of change it was.
                default:
                    AreaChangeHasBeenRejected(stagingAreaOfInterest);
                    logger.LogInformation("Area-change ({ChangeType}) has been rejected for area {StagingAreaName}. Request result was: {ApprovalStatus}",
                        stagingAreaOfInterest.ShouldDelete ? "deletion" : "swap", stagingAreaOfInterest.Name, approvalStatus);
                    continue;
            }
        }

        await dbContext.SaveAndCommitTransaction(transactionId, cancellationToken);

        return answersGiven;
    }

    /// <summary>
    /// If an area exists, update it. Otherwise, create a new area.
    /// files are moved to the production folder.
    /// A swap request is sent to SOLVEREX
    /// </summary>
    private async Task AreaSwapHasBeenApproved(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken)
    {
        //If the staging area has an connection with an area of interest,
        // then the area is updated
        if (stagingAreaOfInterest.AreaOfInterest is { } areaOfInterest)
        {
            logger.LogDebug("Area {StagingAreaName} already exists in the database. Moving and updating aoi.",
                stagingAreaOfInterest.Name);
            
            gisFilesManagement.MoveToHistoricFolder(_lamSettings.GisFolder, areaOfInterest.FilePath);
            areaOfInterest.FilePath =
                gisFilesManagement.MoveToProductionFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);

            areaOfInterest.BoundingBox3006 = stagingAreaOfInterest.BoundingBox3006;
            areaOfInterest.BoundingBoxLocalCrs = stagingAreaOfInterest.BoundingBoxLocalCrs;
            areaOfInterest.UpdatedAt = dateTimeProvider.UtcNow;
            await areaClient.SwapAreaRequest(areaOfInterest.LkAreaId, cancellationToken);
        }
        else
        {
            logger.LogDebug(
                "Area {StagingAreaName} does not exist in the database. Creating aoi.", stagingAreaOfInterest.Name);
            // The constructor is given the relative name returned by the move, not the staging
            // path.
            var relativeFileName =
                gisFilesManagement.MoveToProductionFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);
            var newAoi = new AreaOfInterest(
                stagingAreaOfInterest.LkAreaId,
                stagingAreaOfInterest.Name,
                relativeFileName,
                stagingAreaOfInterest.BoundingBoxLocalCrs,
                stagingAreaOfInterest.BoundingBox3006);
            await areaOfInterestRepository.AddAsync(newAoi, cancellationToken);
            await areaClient.SwapAreaRequest(newAoi.LkAreaId, cancellationToken);
        }

        stagingAreaRepository.Delete(stagingAreaOfInterest);
    }

    /// <summary>
    /// Moves the staging file to the rejected folder and deletes the staging area.
    /// If the area is new, it is also deleted from Lk.
    /// </summary>
    private async Task AreaSwapHasBeenRejected(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken)
    {
        // If the staging area has no connection with an area of interest,
        // then the new area can be deleted from lk.
        if (stagingAreaOfInterest.AreaOfInterest != null)
        {
            logger.LogDebug("Area {StagingAreaName} already exists in the database. " +
                            "The swap has been rejected. Moving file to rejected folder.",
                stagingAreaOfInterest.Name);
        }
        else
        {
            logger.LogDebug("Area {StagingAreaName} does not exist in the database. " +
                            "The swap has been rejected. Moving file to rejected folder " +
                            "and deleting area from Lk.", stagingAreaOfInterest.Name);
            await areaClient.DeleteAreaFromLk(stagingAreaOfInterest.LkAreaId, cancellationToken);
        }
        gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);
        stagingAreaRepository.Delete(stagingAreaOfInterest);
    }

    /// <summary>
    /// Deletes the staging area and the area with the connected file.
    /// Also deletes the data in SolveRex
    /// </summary>
    private async Task AreaDeletionHasBeenApproved(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken)
    {
        //Remove the approval request from LK
        await areaClient.DeleteAreaFromLk(stagingAreaOfInterest.LkAreaId, cancellationToken);
        
        gisFilesManagement.MoveToHistoricFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);

        var areaOfInterest = stagingAreaOfInterest.AreaOfInterest;
        
        // A deletion request without a linked area only cleans up staging and does nothing more.
        stagingAreaRepository.Delete(stagingAreaOfInterest);

        if (areaOfInterest == null)
        {
            return;
        }

        gisFilesManagement.MoveToHistoricFolder(_lamSettings.GisFolder, areaOfInterest.FilePath);
        areaOfInterestRepository.Delete(areaOfInterest);
    }
    
    private void AreaChangeHasBeenRejected(StagingAreaOfInterest stagingAreaOfInterest)
    {
        // A failed move is only logged. The staging record is still deleted, so a missing file
        // cannot make the area come back on every run.
        try
        {
            gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, 
                stagingAreaOfInterest.FilePath);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to move file {FilePath} to rejected folder. " +
                                  "Application will continue to remove the linked data from the database", 
                stagingAreaOfInterest.FilePath);
        }
   
        stagingAreaRepository.Delete(stagingAreaOfInterest);
    }
}
