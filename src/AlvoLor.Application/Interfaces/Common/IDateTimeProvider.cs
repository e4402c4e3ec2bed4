/*
 * Supplies the current local and UTC time, plus a DateOnly date.
 */
namespace AlvoLor.Application.Interfaces.Common
{
    public interface IDateTimeProvider
    {
        public DateTime Now { get; }

        public DateTime UtcNow { get; }

        public DateOnly NowDateOnly { get;}
    }
}
