/*
 * Holds GIS folder, coordinate system, parallelism, file retention, port and email settings.
 * Validation requires the folder to exist and be writable, and the listed numbers to be above
 * zero.
 */
namespace AlvoLor.Application.Configurations
{
    public class LamSettings
    {
        public string GisFolder { get; set; } = ".\\gis-data";

        public int MaxGeometriesPerArea { get; set; } = 100_000;

        public string CoordinateSystem { get; set; } = "EPSG:3006";

        public int MaxParallelization { get; set; } = 4;

        public int MaxAgeOfHistoryFilesInDays { get; set; } = 30;

        public int MaxAgeOfRejectedFilesInDays { get; set; } = 30;

        public int Port { get; set; } = 5000;

        public bool EnableSendingEmails { get; set; } = true;
    }
}
