/*
 * Holds the log folder path and the log retention in days.
 */
namespace AlvoLor.Application.Configurations
{
    public class LogSettings
    {
        public string LogPath { get; set; } = ".\\logs";

        public int MaxLogInDays { get; set; } = 10;
    }
}
