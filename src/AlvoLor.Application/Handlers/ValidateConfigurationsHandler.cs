/*
 * Collects configuration problems into one list rather than stopping at the first one. Handle runs
 * one private check per settings class in a fixed order (case handling, cron jobs, database, LAM,
 * Lk, log) and concatenates their results. Each check reads the option values captured in the
 * constructor and adds a ConfigurationValidationError named after the offending property. Most
 * checks only test values, but some reach outside: the log and GIS folders are probed for write
 * access, the database path goes through IDbValidator, cron strings go through ICronValidator, and
 * the Lk check attempts a login. An empty list means no check added an error.
 */
using Microsoft.Extensions.Logging;

using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Common;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Responses;
using AlvoLor.Application.Utils;
using AlvoLor.Domain.Common;
using AlvoLor.Domain.Models;
using Microsoft.Extensions.Options;

namespace AlvoLor.Application.Handlers
{
    public class ValidateConfigurationsHandler : IValidateConfigurationsHandler
    {
        private readonly ILogger<ValidateConfigurationsHandler> _logger;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly ICronValidator _cronValidator;
        private readonly IDbValidator _dbValidator;
        private readonly IGeoTransformer _geoTransformer;
        private readonly IEllaValidationClient _ellaValidationClient;
        /// <summary>
        /// Read only for its OrganizationId during the Lk check; nothing in this handler sets it.
        /// </summary>
        private readonly LkIdentity _lkIdentity;
        private readonly CaseHandlingSettings _caseHandlingSettings;
        private readonly CronJobSettings _cronJobSettings;
        private readonly DatabaseSettings _databaseSettings;
        private readonly LamSettings _lamSettings;
        private readonly LkSettings _lkSettings;
        private readonly LogSettings _logSettings;

        /// <summary>
        /// Reads each IOptions&lt;T&gt;.Value once, so every check below works from the values held
        /// when the handler was built.
        /// </summary>
        public ValidateConfigurationsHandler(
            ILogger<ValidateConfigurationsHandler> logger,
            IOptions<CaseHandlingSettings> caseHandlingOptions,
            IOptions<CronJobSettings> cronJobOptions,
            IOptions<DatabaseSettings> databaseOptions,
            IOptions<LamSettings> lamOptions,
            IOptions<LkSettings> lkOptions,
            IOptions<LogSettings> logOptions,
            IDateTimeProvider dateTimeProvider,
            ICronValidator cronValidator,
            IDbValidator dbValidator,
            IGeoTransformer geoTransformer,
            IEllaValidationClient ellaValidationClient,
            LkIdentity lkIdentity)
        {
            _logger               = logger;
            _dateTimeProvider     = dateTimeProvider;
            _cronValidator        = cronValidator;
            _dbValidator          = dbValidator;
            _geoTransformer       = geoTransformer;
            _ellaValidationClient = ellaValidationClient;
            _lkIdentity           = lkIdentity;
            _caseHandlingSettings = caseHandlingOptions.Value;
            _cronJobSettings      = cronJobOptions.Value;
            _databaseSettings     = databaseOptions.Value;
            _lamSettings          = lamOptions.Value;
            _lkSettings           = lkOptions.Value;
            _logSettings          = logOptions.Value;
        }

        /// <summary>
        /// Runs the checks one after another and appends their errors, so the output is grouped by
        /// settings class in this order. Only the Lk check is awaited, because it attempts a login.
        /// </summary>
        public async Task<IList<ConfigurationValidationError>> Handle(CancellationToken cancellationToken)
        {
            var errors = new List<ConfigurationValidationError>();

            errors.AddRange(ValidateCaseHandlingSettings());
            errors.AddRange(ValidateCronJobSettings());
            errors.AddRange(ValidateDatabaseSettings());
            errors.AddRange(ValidateLamSettings());
            errors.AddRange(await ValidateLkSettings());
            errors.AddRange(ValidateLogSettings());

            return errors;
        }

        private IEnumerable<ConfigurationValidationError> ValidateLogSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // A blank path is reported here and still goes on to the write test below, so one bad
            // value can produce two errors for LogPath.
            if (string.IsNullOrWhiteSpace(_logSettings.LogPath))
            {
                errors.Add(new ConfigurationValidationError(nameof(_logSettings.LogPath), "The value cannot be empty or whitespace"));
            }

            // Any false result from FileHelpers.CheckIfWriteAccessToPath is reported as a
            // permissions problem.
            if (!FileHelpers.CheckIfWriteAccessToPath(_logSettings.LogPath))
            {
                errors.Add(new ConfigurationValidationError(nameof(_logSettings.LogPath), "The specified log folder is not writable. Please check the permissions"));
            }

            // Zero and negative values fail, so 1 is the smallest accepted retention.
            if (_logSettings.MaxLogInDays <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_logSettings.MaxLogInDays), "The value must be greater than 0. Default value is 10"));
            }

            return errors;
        }

        private async Task<IEnumerable<ConfigurationValidationError>> ValidateLkSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // These five checks need no network. Each blank value adds its own error, so all
            // missing credentials are reported together.
            if (string.IsNullOrWhiteSpace(_lkSettings.BaseUrl))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.BaseUrl), "The value cannot be empty or whitespace"));
            }

            if (string.IsNullOrWhiteSpace(_lkSettings.ApiVersionPath))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiVersionPath), "The value cannot be empty or whitespace"));
            }

            // A blank key gets only the empty-value error. A nonblank key is then checked for
            // length: 31 characters fail and 32 pass.
            if (string.IsNullOrWhiteSpace(_lkSettings.ApiKey))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiKey), "The value cannot be empty or whitespace"));
            }
            else if (_lkSettings.ApiKey.Length < 32)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiKey), "The API key must be at least 32 characters long"));
            }

            if (string.IsNullOrWhiteSpace(_lkSettings.ApiUsername))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiUsername), "The value cannot be empty or whitespace"));
            }

            if (string.IsNullOrWhiteSpace(_lkSettings.ApiPassword))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiPassword), "The value cannot be empty or whitespace"));
            }

            // Only continue if we have the bare minimum to be able to login
            if (errors.Count > 0) return errors;

            // Reached only when all five values are nonblank and the key has at least 32
            // characters, because any earlier error returns before this point. A failed login is
            // reported under ApiKey.
            if (await _ellaValidationClient.ValidateLoginAsync() == false)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lkSettings.ApiKey), "Canẗ login to Lk. Please check your URLs and credentials"));
            }

            // Runs even after a failed login. An empty OrganizationId on the injected LkIdentity
            // adds a separate error under a literal property name.
            if (string.IsNullOrWhiteSpace(_lkIdentity.OrganizationId)) {
                errors.Add(new ConfigurationValidationError("OrganizationId", "The organization ID could not be fetched from the API"));
            }

            return errors;
        }

        private IEnumerable<ConfigurationValidationError> ValidateLamSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // Zero and negative ports fail; no upper bound is checked here.
            if (_lamSettings.Port <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.Port), "The port must be set"));
            }

            // A blank value also fails the existence test below, so it yields both this error and
            // the does-not-exist error.
            if (string.IsNullOrWhiteSpace(_lamSettings.GisFolder))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.GisFolder), "The GIS folder path cannot be empty or whitespace"));
            }

            // The write-access probe runs only for an existing folder, so a missing folder is
            // reported once rather than also as unwritable.
            if (!Directory.Exists(_lamSettings.GisFolder))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.GisFolder), "The specified GIS folder does not exist"));
            }
            else if (!FileHelpers.CheckIfWriteAccessToPath(_lamSettings.GisFolder))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.GisFolder), $"The specified GIS folder is not writable. Please check the permissions"));
            }

            // The support check is skipped for a blank value, so IGeoTransformer never receives an
            // empty coordinate system.
            if (string.IsNullOrWhiteSpace(_lamSettings.CoordinateSystem))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.CoordinateSystem), "Coordinate system must be specified"));
            }
            else if (!_geoTransformer.IsCoordinateSystemSupported(_lamSettings.CoordinateSystem))
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.CoordinateSystem), $"Coordinate system '{_lamSettings.CoordinateSystem}' is not supported"));
            }


            // These limits only need to be positive: 0 or below fails, and 1 passes.
            if (_lamSettings.MaxGeometriesPerArea <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.MaxGeometriesPerArea), "Value must be greater than 0. Default value is 100_000"));
            }

            if (_lamSettings.MaxParallelization <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.MaxParallelization), "Value must be greater than 0. Default value is 4"));
            }

            if (_lamSettings.MaxAgeOfHistoryFilesInDays <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.MaxAgeOfHistoryFilesInDays), "Value must be greater than 0. Default value is 90"));
            }

            if (_lamSettings.MaxAgeOfRejectedFilesInDays <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_lamSettings.MaxAgeOfRejectedFilesInDays), "Value must be greater than 0. Default value is 90"));
            }

            return errors;
        }

        private IEnumerable<ConfigurationValidationError> ValidateDatabaseSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // Leaves the whole path and permission test to IDbValidator; a false result adds one
            // error.
            if (!_dbValidator.CanIAccessTheDb(_databaseSettings.DbPath))
            {
                errors.Add(new ConfigurationValidationError(nameof(_databaseSettings.DbPath), "The database file could not be accessed. Please check the path and write permissions to the containing folder."));
            }

            if (_databaseSettings.MaxCaseAgeInDays <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_databaseSettings.MaxCaseAgeInDays), "The value must be greater than 0. Default value is 30"));
            }

            if (_databaseSettings.MaxNumberOfCases <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_databaseSettings.MaxNumberOfCases), "The value must be greater than 0. Default value is 100000"));
            }

            return errors;
        }

        private IEnumerable<ConfigurationValidationError> ValidateCronJobSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // Area-sync-only mode is flagged by passing true as the third argument, the only entry
            // in this handler built that way.
            if (_cronJobSettings.RunOnlyAreaSync)
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.RunOnlyAreaSync), "You are only running area-sync mode, no case analysis happening. Are you sure this is what you want?", true));
            }

            // Each schedule is checked on its own, so several bad expressions produce several
            // errors.
            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.UpdateAreasOfInterestCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.UpdateAreasOfInterestCron), "Has an invalid cron expression"));
            }

            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.CheckAreaChangeApprovalCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.CheckAreaChangeApprovalCron), "Has an invalid cron expression"));
            }

            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.FetchCasesCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.FetchCasesCron), "Has an invalid cron expression"));
            }

            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.SystemCleanupCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.SystemCleanupCron), "Has an invalid cron expression"));
            }

            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.ClearCasesCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.ClearCasesCron), "Has an invalid cron expression"));
            }

            if (!_cronValidator.ValidateCronExpression(_cronJobSettings.SendEmailReportCron))
            {
                errors.Add(new ConfigurationValidationError(nameof(_cronJobSettings.SendEmailReportCron), "Has an invalid cron expression"));
            }

            return errors;
        }

        private IEnumerable<ConfigurationValidationError> ValidateCaseHandlingSettings()
        {
            var errors = new List<ConfigurationValidationError>();

            // Both ends are inclusive: 0 and 1000 pass, while -1 and 1001 fail.
            if (_caseHandlingSettings.CaseAnalyseBufferInMeters < 0 || _caseHandlingSettings.CaseAnalyseBufferInMeters > 1000)
            {
                errors.Add(new ConfigurationValidationError(nameof(_caseHandlingSettings.CaseAnalyseBufferInMeters), "Value must be between 0 and 1000m"));
            }

            // A blank start date takes the else branch below and is reported as missing.
            if (!string.IsNullOrWhiteSpace(_caseHandlingSettings.CaseStartDate))
            {
                // DateTime.TryParse uses the current culture, so the formats it accepts depend on
                // the machine and are not limited to the yyyy-MM-dd named in the message.
                if (!DateTime.TryParse(_caseHandlingSettings.CaseStartDate, out var caseStartDate))
                {
                    errors.Add(new ConfigurationValidationError(nameof(_caseHandlingSettings.CaseStartDate), "Invalid date format. Expected format: yyyy-MM-dd"));
                }
                else
                {
                    // The limit is local midnight at the start of tomorrow. If today is day D, D+1
                    // at 00:00 passes but D+1 at 00:01 fails, because only values after the limit
                    // are rejected.
                    if (caseStartDate > _dateTimeProvider.Now.Date.AddDays(1))
                    {
                        errors.Add(new ConfigurationValidationError(nameof(_caseHandlingSettings.CaseStartDate), "Should not be more than one day in the future"));
                    }
                }
            }
            else
            {
                errors.Add(new ConfigurationValidationError(nameof(_caseHandlingSettings.CaseStartDate), "Missing start date from when to fetch cases. Expected format: yyyy-MM-dd"));
            }

            // Zero or negative fails, so 1 is the smallest accepted value.
            if (_caseHandlingSettings.ValidDays <= 0)
            {
                errors.Add(new ConfigurationValidationError(nameof(_caseHandlingSettings.ValidDays), "Value must be greater than 0"));
            }

            return errors;
        }
    }
}
