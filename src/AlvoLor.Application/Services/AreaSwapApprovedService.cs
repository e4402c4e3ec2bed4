/*
 * Promotes a staged area of interest into production. Both public entry points funnel into one
 * routine, which differs only in whether the area client's swap request is sent first. The staged
 * GIS file is moved into the production folder under the configured GIS folder. If the staging
 * record already links an existing area, that area's current file is archived to the historic
 * folder first, and its path, bounding boxes and update time are overwritten; otherwise a new area
 * record is added. The staging record is then passed to Delete if its Id is positive, and no save
 * or commit is called anywhere in this class.
 */
using AlvoLor.Application.Configurations;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Services;

public class AreaSwapApprovedService(
    ILogger<AreaSwapApprovedService> logger,
    IOptions<LamSettings> settings,
    IDateTimeProvider dateTimeProvider,
    IGisFilesManagement gisFilesManagement,
    ISolveRexAreaClient areaClient,
    IAreaOfInterestRepository areaOfInterestRepository,
    IStagingAreaOfInterestRepository stagingAreaRepository)
    : IAreaSwapApprovedService
{
    /// <summary>
    /// Settings are read once, at construction; GisFolder is the root passed to every file move
    /// below.
    /// </summary>
    private readonly LamSettings _lamSettings = settings.Value;

    public Task AutoApprovedSwap(StagingAreaOfInterest stagingAreaOfInterest,
        CancellationToken cancellationToken)
    {
        // Auto-approved swaps skip the outbound swap request and only do the local file moves and
        // record updates.
        return InternalSwap(stagingAreaOfInterest, isAutoApproved: true, cancellationToken);
    }

    public Task Swap(StagingAreaOfInterest stagingAreaOfInterest, CancellationToken cancellationToken)
    {
        // Manual approval also sends a swap request for the staging LkAreaId before any local
        // work.
        return InternalSwap(stagingAreaOfInterest, isAutoApproved: false, cancellationToken);
    }

    private async Task InternalSwap(StagingAreaOfInterest stagingAreaOfInterest, bool isAutoApproved,
        CancellationToken cancellationToken)
    {
        logger.LogInformation($"Area swap requested for {stagingAreaOfInterest.Name}. Auto-approved: {isAutoApproved}");

        if (!isAutoApproved)
        {
            logger.LogInformation("Area-swap has been requested for area {StagingAreaName}",
                stagingAreaOfInterest.Name);
            // Awaited before any file move, so if this call throws, no file or record has been
            // changed yet.
            await areaClient.SwapAreaRequest(stagingAreaOfInterest.LkAreaId, cancellationToken);
        }

        // A non-null linked area means the staged file replaces an existing production area rather
        // than creating one.
        var aoi = stagingAreaOfInterest.AreaOfInterest;

        if (aoi is not null)
        {
            logger.LogDebug("Area {StagingAreaName} already exists in the database. Moving and updating aoi.",
                stagingAreaOfInterest.Name);
            // The old file leaves production before the staged file moves in. If the second move
            // throws, the old file stays archived while aoi.FilePath still holds its former path.
            gisFilesManagement.MoveToHistoricFolder(_lamSettings.GisFolder, aoi.FilePath);
            // The record takes the path returned by the move; its old path is the file just
            // archived.
            aoi.FilePath =
                gisFilesManagement.MoveToProductionFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);

            // Only the two bounding boxes are copied from staging; the existing area's Name and
            // LkAreaId are left unchanged.
            aoi.BoundingBox3006 = stagingAreaOfInterest.BoundingBox3006;
            aoi.BoundingBoxLocalCrs = stagingAreaOfInterest.BoundingBoxLocalCrs;
            aoi.UpdatedAt = dateTimeProvider.UtcNow;
        }
        else
        {
            logger.LogDebug("Area {StagingAreaName} does not exist in the database. Creating aoi.",
                stagingAreaOfInterest.Name);
            var filePath =
                gisFilesManagement.MoveToProductionFolder(_lamSettings.GisFolder, stagingAreaOfInterest.FilePath);
            // The new area keeps the staging LkAreaId and Name; note that the constructor takes
            // the local-CRS box before the 3006 box.
            var newAoi = new AreaOfInterest(stagingAreaOfInterest.LkAreaId, stagingAreaOfInterest.Name, filePath,
                stagingAreaOfInterest.BoundingBoxLocalCrs, stagingAreaOfInterest.BoundingBox3006);
            await areaOfInterestRepository.AddAsync(newAoi, cancellationToken);
        }

        // Only positive Ids reach Delete; for example, a staging object with the default Id of 0
        // is left alone.
        if (stagingAreaOfInterest.Id > 0)
        {
            stagingAreaRepository.Delete(stagingAreaOfInterest);
        }
    }
}
