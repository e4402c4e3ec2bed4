/*
 * Holds the job schedules as six-field cron strings, each checked by ICronValidator during
 * validation. It also holds a flag for area-sync-only mode, which validation flags.
 */
namespace AlvoLor.Application.Configurations
{
    public class CronJobSettings
    {
        public bool RunOnlyAreaSync { get; set; }

        public string UpdateAreasOfInterestCron { get; set; } = "0 0 4 * * *";

        public string CheckAreaChangeApprovalCron { get; set; } = "0 0/10 * * * *";

        public string FetchCasesCron { get; set; } = "0 0/2 * * * *";

        public string SystemCleanupCron { get; set; } = "0 15 3 * * *";

        public string ClearCasesCron { get; set; } = "0 0 3 * * *";

        public string SendEmailReportCron { get; set; } = "0 30 3 * * *";
    }
}
