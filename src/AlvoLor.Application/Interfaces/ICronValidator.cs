/*
 * Validates cron strings and gives the previous run time of an expression.
 */
namespace AlvoLor.Application.Interfaces
{
    public interface ICronValidator
    {
        bool ValidateCronExpression(string cronExpression);

        DateTime GetPreviousRun(string cron);
    }
}
