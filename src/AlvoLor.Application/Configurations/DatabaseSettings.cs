/*
 * Holds the database file path and two case retention limits, both required above zero.
 */
namespace AlvoLor.Application.Configurations
{
    public class DatabaseSettings
    {
        public string DbPath { get; set; } = ".\\db\\lemmy.db";

        public int MaxCaseAgeInDays { get; set; } = 30;

        public int MaxNumberOfCases { get; set; } = 100_000;
    }
}
