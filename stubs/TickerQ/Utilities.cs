// Stand-in for the TickerQ scheduler, which no package registry here serves: the attribute, enum,
// options and handler interface that the service's jobs use.

namespace TickerQ.Utilities.Base
{
    using TickerQ.Utilities.Enums;

    /// <summary>
    /// Marks a job method. The cron has six fields (seconds first), or names a configuration key as
    /// "%Section:Key%".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TickerFunctionAttribute(string functionName, string cronExpression, TickerTaskPriority priority) : Attribute
    {
        public string FunctionName { get; } = functionName;

        public string CronExpression { get; } = cronExpression;
    }

    /// <summary>
    /// Handed to each run of a job.
    /// </summary>
    public class TickerFunctionContext
    {
    }
}

namespace TickerQ.Utilities.Enums
{
    public enum TickerTaskPriority
    {
        Normal
    }
}

namespace TickerQ.Utilities.Entities
{
    public class SchedulerOptions
    {
        /// <summary>
        /// How many job runs may go on at once.
        /// </summary>
        public int MaxConcurrency { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// The name of this node, shown on the dashboard.
        /// </summary>
        public string NodeIdentifier { get; set; } = Environment.MachineName;

        /// <summary>
        /// How often a job waiting for its next run checks the clock again, so that a clock change
        /// or a long sleep doesn't make it miss a run.
        /// </summary>
        public TimeSpan FallbackIntervalChecker { get; set; } = TimeSpan.FromHours(1);
    }
}

namespace TickerQ.Utilities.Interfaces
{
    /// <summary>
    /// Gets the exceptions that job runs throw.
    /// </summary>
    public interface ITickerExceptionHandler
    {
        Task HandleExceptionAsync(Exception exception, string functionName);
    }
}
