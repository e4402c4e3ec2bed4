/*
 * Scans the watch folder under the configured GIS folder and handles each file by its kind. A .txt
 * file asks for deletion of the area named after the file. A file that fails the GeoPackage check
 * is rejected with a notification. Any other file is read, validated, converted to SWEREF 99 TM,
 * squarified and sent to the area client as a new or updated area. Failed files go to the rejected
 * folder; the rest go to the staging folder as staging rows, unless approval reports an automatic
 * swap, which is handed to the swap service. Handle returns how many files it counted as affected
 * areas.
 */
using AlvoLor.Application.Common;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Application.Requests;
using AlvoLor.Application.Responses;
using AlvoLor.Application.Utils;
using AlvoLor.Application.Utils.Exceptions;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NetTopologySuite.Geometries;
using System.IO;

namespace AlvoLor.Application.Handlers
{
    public class SyncAreaOfInterestHandler(
        ILogger<SyncAreaOfInterestHandler> logger,
        IOptions<LamSettings> lamSettings,
        IGeoPackageHandler geoPackageHandler,
        ISquarify squarify,
        IGeoTransformer geoTransformer,
        ISolveRexAreaClient areaClient,
        IGisFilesManagement gisFilesManagement,
        ICommandContext dbContext,
        IAreaSwapApprovedService areaSwapApprovedService,
        IAreaOfInterestRepository areaOfInterestRepository,
        IStagingAreaOfInterestRepository stagingAreaRepository) : ISyncAreaOfInterestHandler
    {
        /// <summary>
        /// Read once at construction; GisFolder is the root for the watch, rejected and staging
        /// folders, and CoordinateSystem names the system the input files are in.
        /// </summary>
        private readonly LamSettings _lamSettings = lamSettings.Value;

        public async Task<int> Handle(CancellationToken cancellationToken)
        {
            var gisFilesDirectory = Path.Combine(_lamSettings.GisFolder, Constants.GisFolders.WatchFolder);
            var filesInFolder = gisFilesManagement.GetFilesInFolder(gisFilesDirectory);

            // An empty watch folder returns 0 without opening any transaction.
            if (!filesInFolder.Any())
            {
                return 0;
            }

            var affectedAreas = 0;

            foreach (var file in filesInFolder)
            {
                if (IsTextFile(file))
                {
                    // Each file gets its own transaction, so one file's staging rows are committed
                    // independently of the others. It is committed even when the file fails, so
                    // the rows stay in step with the files already moved.
                    var delTransaction = await dbContext.BeginLemmyTransaction(cancellationToken);
                    try
                    {
                        // Only counted when the deletion was accepted; in the false cases
                        // MarkAreaToDeleted has already moved the file to the rejected folder.
                        if (await MarkAreaToDeleted(file, cancellationToken))
                        {
                            logger.LogInformation("An area deletion was requested by the file: {file}", file);
                            affectedAreas++;
                        }
                    }
                    finally
                    {
                        // Runs even when MarkAreaToDeleted throws, but the exception still leaves
                        // Handle after the commit, so the remaining files in the loop are not
                        // processed.
                        await dbContext.SaveAndCommitTransaction(delTransaction, cancellationToken);
                    }
                }
                else if (!CheckFileIsSqlite(file))
                {
                    logger.LogWarning("File {file} is not a sqlite file. Moved to rejected", file);
                    // Rejected files get no transaction and are not counted.
                    gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, file);
                    await areaClient.SendNotificationAsync(
                        NotificationRequestHelper.GetInvalidAreaGeometriesNotificationRequest(file),
                        cancellationToken);
                }
                else
                {
                    var transaction = await dbContext.BeginLemmyTransaction(cancellationToken);
                    try
                    {
                        await AddOrUpdateAreaOfInterest(file, cancellationToken);
                    }
                    finally
                    {
                        await dbContext.SaveAndCommitTransaction(transaction, cancellationToken);
                    }
                    // Counted only when AddOrUpdateAreaOfInterest returns rather than throws.
                    affectedAreas++;
                }
            }
            return affectedAreas;
        }

        /// <summary>
        /// The area is looked up by the file name from GetFileName. Returns true only after the
        /// area client accepts the deletion and a staging row with ShouldDelete set is saved, which
        /// also moves the file to the staging folder.
        /// </summary>
        private async Task<bool> MarkAreaToDeleted(string filePath, CancellationToken cancellationToken)
        {
            string fileName = gisFilesManagement.GetFileName(filePath);
            AreaOfInterest? area = await areaOfInterestRepository.GetAreaByNameAsync(fileName, cancellationToken);
            if (area is null)
            {
                logger.LogWarning("File {filePath} requested an area deletion, but no area with that name exists. Moved to rejected", filePath);
                gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, filePath);
                return false;
            }


            // A deletion carries no geometry, so both GeoJSON fields are empty.
            StagingAreaOfInterest deleteStagingArea = new StagingAreaOfInterest(fileName, filePath, "", "")
            {
                AreaOfInterestId = area.Id,
                AreaOfInterest = area
            };
            deleteStagingArea.LkAreaId = area.LkAreaId;
            deleteStagingArea.ShouldDelete = true;

            // The remote deletion is requested before anything is saved; if it fails, no staging
            // row is added.
            var successfullyDeletedFromLk = await areaClient.DeleteAreaRequest(area.LkAreaId, cancellationToken);

            if (!successfullyDeletedFromLk)
            {
                logger.LogWarning("Could not request deletion of area {areaName} from Lk. Moved to rejected", fileName);
                gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, filePath);
                return false;
            }

            await SaveStagingArea(deleteStagingArea, cancellationToken);
            return true;
        }


        /// <summary>
        /// Builds both geometry forms and asks for approval before deciding where the file ends up.
        /// An automatic swap goes to the swap service; any other status is saved as a pending
        /// staging row.
        /// </summary>
        private async Task AddOrUpdateAreaOfInterest(string filePath, CancellationToken cancellationToken)
        {
            var fileName = gisFilesManagement.GetFileName(filePath);
            logger.LogInformation("Processing file " + fileName);

            // Both lookups use the same file name: an existing area makes the request an update,
            // and an existing staging row is replaced by this file.
            var existingArea = await areaOfInterestRepository.GetAreaByNameAsync(fileName, cancellationToken);
            var existingStageArea = await stagingAreaRepository.GetAreaByNameAsync(fileName, cancellationToken);

            var squaredGeometry = await GetSquaredGeometryInSweref99(filePath, fileName, cancellationToken);

            // Null means GetSquaredGeometryInSweref99 has already moved the file to the rejected
            // folder and sent a notification.
            if (squaredGeometry == null)
            {
                return;
            }

            // Converts the squared SWEREF 99 TM geometry back to the configured system, so the
            // staging row holds the shape in both systems.
            var localCoordinateSystemGeometry = ConvertGeometryToLocalCoordinateSystem(squaredGeometry);

            var localCoordinateSystemGeometryGeoJson = geoTransformer.GeometryToGeoJson(localCoordinateSystemGeometry);
            var squaredGeometryGeoJson = geoTransformer.GeometryToGeoJson(squaredGeometry);

            logger.LogInformation("Sweref99 is: " + squaredGeometryGeoJson);
            logger.LogDebug("Local coordinate system is: \n" + localCoordinateSystemGeometryGeoJson);

            // The request is built from the SWEREF 99 TM shape, split into single polygons.
            var squaredGeometries = BreakOutMultipolygon(squaredGeometry);
            var stageArea = new StagingAreaOfInterest(fileName, filePath, localCoordinateSystemGeometryGeoJson, squaredGeometryGeoJson);
            if (existingStageArea is not null)
            {
                // The older pending file for this name is moved to rejected and its row deleted,
                // so the new file takes its place.
                RejectExistingStagingArea(existingStageArea);
            }
            if (existingArea is not null)
            {
                stageArea.SetAreaOfInterest(existingArea);
            }

            // May set LkAreaId on stageArea, either from the create response or from an area
            // already registered under this name.
            var status = await RequestApproval(stageArea, squaredGeometries, cancellationToken);

            // If the request is accepted, do not save a stagingArea, approve the area swap
            if (status == AreaRequestStatusEnum.AutomaticallySwapped)
            {
                // In this branch this method neither moves the file to staging nor adds a staging
                // row.
                await areaSwapApprovedService.AutoApprovedSwap(stageArea, cancellationToken);
            }
            else
            {
                await SaveStagingArea(stageArea, cancellationToken);
            }
        }

        /// <summary>
        /// Any exception while reading, validating, converting or squaring is caught here. The file
        /// is moved to the rejected folder, a notification is sent and null is returned. Swapped
        /// coordinates have their own catch, placed first, and their own notification; every other
        /// exception, including FileHasNoGeometriesException, gets the invalid-file notification.
        /// </summary>
        private async Task<Geometry?> GetSquaredGeometryInSweref99(string filePath, string fileName, CancellationToken cancellationToken)
        {
            Geometry? squaredGeometry = null;
            try
            {
                var geometriesFromFile = GetGeometriesFromFile(filePath);

                ValidateGeometries(geometriesFromFile);


                var sweref99Geometries = ConvertGeometriesToSweref99Tm(geometriesFromFile);

                squaredGeometry = SquarifyGeometries(sweref99Geometries);
            }
            catch (FileCoordinatesAreSwappedException exception)
            {
                logger.LogWarning(exception, "The file geometries with swapped coordinates");
                gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, filePath);
                await areaClient.SendNotificationAsync(
                    NotificationRequestHelper.GetSwappedCoordinatesNotificationRequest(fileName),
                   cancellationToken);

            }
            catch (Exception e)
            {
                if (e is FileHasNoGeometriesException)
                {
                    logger.LogWarning(e, "The file has no geometries. This is an invalid file.");
                }
                else
                {
                    logger.LogError(e, "Failed to read or squarify geometry");
                }

                gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, filePath);
                await areaClient.SendNotificationAsync(
                    NotificationRequestHelper.GetInvalidAreaFileNotificationRequest(fileName),
                    cancellationToken);
            }
            return squaredGeometry;
        }

        // If file has no geometries, or any of the geometries have swapped coordinates, the SWEREF coordinates will be incorrectly calculated.
        // This exception is thrown early on, when the geometries are isolated, to prevent this.
        private void ValidateGeometries(IList<Geometry> geometriesFromFile)
        {
            // A null list and an empty list are both treated as having no geometries.
            if (geometriesFromFile is null || !geometriesFromFile.Any())
            {
                throw new FileHasNoGeometriesException();
            }
            foreach (var geometry in geometriesFromFile)
            {
                // Validation stops at the first geometry whose axes are reported as swapped.
                if (geoTransformer.HasSwapXyAxis(geometry))
                {
                    throw new FileCoordinatesAreSwappedException();
                }
            }
        }

        private IList<Geometry> GetGeometriesFromFile(string filePath)
        {
            var gPackageGeometries = geoPackageHandler.GetAllGeometries(filePath);
            // Released right after reading; if GetAllGeometries throws, this line is not reached.
            geoPackageHandler.Dispose(filePath);
            return gPackageGeometries;
        }

        private IList<Geometry> ConvertGeometriesToSweref99Tm(IList<Geometry> geometryList)
        {
            LamCoordinateSystem inputCoordinateSystem = new LamCoordinateSystem(_lamSettings.CoordinateSystem);
            LamCoordinateSystem outputCoordinateSystem = LamCoordinateSystem.SWEREF99TM;

            // When the configured system already is SWEREF 99 TM, the same list is returned
            // without conversion.
            if (Equals(inputCoordinateSystem, outputCoordinateSystem))
            {
                return geometryList;
            }
            var convertedGeometries = new List<Geometry>();
            foreach (Geometry geometry in geometryList)
            {
                var sweref99Geometry = geoTransformer.ConvertGeometryToCoordinateSystem(geometry, inputCoordinateSystem, outputCoordinateSystem);
                convertedGeometries.Add(sweref99Geometry);
            }
            return convertedGeometries;
        }

        private Geometry SquarifyGeometries(IList<Geometry> sweref99Geometries)
        {
            // Squaring is done in SWEREF 99 TM so that squareSize is measured in metres: squares of
            // 1000 m, on up to MaxParallelization threads.
            return squarify.ToSquare(sweref99Geometries, threads: _lamSettings.MaxParallelization, squareSize: 1000);
        }

        /// <summary>
        /// The inverse of ConvertGeometriesToSweref99Tm: the input and output systems are passed in
        /// the opposite order to turn a SWEREF 99 TM geometry back into the configured system.
        /// </summary>
        private Geometry ConvertGeometryToLocalCoordinateSystem(Geometry geometry)
        {
            LamCoordinateSystem inputCoordinateSystem = new LamCoordinateSystem(_lamSettings.CoordinateSystem);
            LamCoordinateSystem outputCoordinateSystem = LamCoordinateSystem.SWEREF99TM;

            if (!Equals(inputCoordinateSystem, outputCoordinateSystem))
            {
                return geoTransformer.ConvertGeometryToCoordinateSystem(geometry, outputCoordinateSystem, inputCoordinateSystem);
            }
            return geometry;
        }

        private static IList<Geometry> BreakOutMultipolygon(Geometry squaredGeometry)
        {
            // Any geometry other than a MultiPolygon becomes a one-item list; a MultiPolygon made
            // of 3 polygons yields 3 items.
            if (squaredGeometry is not MultiPolygon multiPoly)
            {
                return new List<Geometry>() { squaredGeometry };
            }
            return multiPoly.Geometries;
        }

        /// <summary>
        /// Three paths. A new area whose name is free is created. A new area whose name the client
        /// already knows is sent as an update under the id it returned. An existing area is updated
        /// with the LkAreaId already on the staging row.
        /// </summary>
        private async Task<AreaRequestStatusEnum> RequestApproval(StagingAreaOfInterest stageArea, IList<Geometry> squaredGeometries, CancellationToken cancellationToken)
        {
            logger.LogInformation("Requesting approval for area " + stageArea.Name);

            // If area has no ref to AlvoLor-database, it is a new area
            if (stageArea.AreaOfInterest is null)
            {
                var id = await areaClient.GetAreaIdIfExists(new GetAreaRequest
                {
                    AreaName = stageArea.Name
                }, cancellationToken);

                if (id is null)
                {
                    var createAreaRequest = new CreateAreaRequest(stageArea.Name, squaredGeometries);
                    var createAreaResponse = await areaClient.NewAreaRequest(createAreaRequest, cancellationToken);
                    // Keeps the client's id for the new area on the staging row.
                    stageArea.LkAreaId = createAreaResponse.AreaId;
                    return createAreaResponse.Status;
                }
                else
                {
                    logger.LogWarning($"Area name already taken. Area will be treated as an update.");
                    stageArea.LkAreaId = id.Value;
                }
            }
            // Else area should be updated
            var updateAreaRequest = new UpdateAreaRequest(stageArea.LkAreaId, squaredGeometries);
            var updateAreaResponse = await areaClient.UpdateAreaRequest(updateAreaRequest, cancellationToken);
            return updateAreaResponse.Status;
        }

        private async Task SaveStagingArea(StagingAreaOfInterest stageArea, CancellationToken cancellationToken)
        {
            logger.LogInformation("Saving to staging area " + stageArea.Name);
            // The move returns the file's new path, which replaces FilePath before the row is
            // added, so the row points at the staging copy.
            stageArea.FilePath = gisFilesManagement.MoveToStagingFolder(_lamSettings.GisFolder, stageArea.FilePath);

            await stagingAreaRepository.AddAsync(stageArea, cancellationToken);
        }

        private void RejectExistingStagingArea(StagingAreaOfInterest stageArea)
        {
            logger.LogWarning("Area is rejected with name {areaName}.", stageArea.Name);
            gisFilesManagement.MoveToRejectedFolder(_lamSettings.GisFolder, stageArea.FilePath);
            // The row is removed through the repository without awaiting, and the caller commits
            // afterwards.
            stagingAreaRepository.Delete(stageArea);
        }
        private bool CheckFileIsSqlite(string filePath)
        {
            return geoPackageHandler.CheckIfFileIsValidGeoPackage(filePath);
        }

        private static bool IsTextFile(string filePath)
        {
            // Case-insensitive, so "AREA.TXT" also counts as a text file.
            return Path.GetExtension(filePath).Equals(".txt", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
