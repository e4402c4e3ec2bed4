/*
 * Deletes files from the rejected and history folders under the GIS folder once their last access
 * time is older than each folder's configured limit in days, and returns how many files were
 * deleted.
 */
using AlvoLor.Application.Common;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;

namespace AlvoLor.Application.Handlers
{
    public class SystemCleanFilesHandler : ISystemCleanFilesHandler
    {
        private readonly ILogger<SystemCleanFilesHandler> _logger;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly LamSettings _lamSettings;

        public SystemCleanFilesHandler(
            ILogger<SystemCleanFilesHandler> logger,
            IDateTimeProvider dateTimeProvider,
            IOptions<LamSettings> lamSettings)
        {
            _logger = logger;
            _dateTimeProvider = dateTimeProvider;
            _lamSettings = lamSettings.Value;
        }

        public Task<int> Handle(CancellationToken cancellationToken)
        {
            int numberOfDeletedFiles = 0;

            var rejectedFilesFolder = Path.Combine(_lamSettings.GisFolder, Constants.GisFolders.RejectedFolder);
            numberOfDeletedFiles += RemoveOldFilesFromFolder(rejectedFilesFolder, _lamSettings.MaxAgeOfRejectedFilesInDays);

            var archivedFolder = Path.Combine(_lamSettings.GisFolder, Constants.GisFolders.HistoryFolder);
            numberOfDeletedFiles += RemoveOldFilesFromFolder(archivedFolder, _lamSettings.MaxAgeOfHistoryFilesInDays);

            // The work is synchronous, so the count is wrapped in a completed task.
            return Task.FromResult(numberOfDeletedFiles);
        }

        /// <summary>
        /// Both callers pass a configured limit, so the default of 30 days is not used by this
        /// class.
        /// </summary>
        private int RemoveOldFilesFromFolder(string folderPath, int maxAgeAllowed = 30)
        {
            int numberOfDeletedFiles = 0;

            // Only top-level files are listed; subfolders are not cleaned, and a missing folder
            // makes Directory.GetFiles throw.
            string[] files = Directory.GetFiles(folderPath);

            foreach (string file in files)
            {
                // Age is measured from last access time, not last write time, against the
                // provider's Now.
                var age = _dateTimeProvider.Now - File.GetLastAccessTime(file);

                // Strictly greater: with a limit of 30, a file 30.5 days old is deleted, while one
                // exactly 30 days old is kept.
                if (age.TotalDays > maxAgeAllowed)
                {
                    _logger.LogDebug("Deleting file: {FileName}", file);

                    File.Delete(file);
                    numberOfDeletedFiles++;
                }
            }
            return numberOfDeletedFiles;
        }
    }
}
