/*
 * Exception for coordinate system errors, with an optional wrapped cause.
 */
namespace AlvoLor.Domain.Exceptions;

public class CoordinateSystemException : Exception
{
    public CoordinateSystemException(string message) : base(message)
    { }

    /// <summary>
    /// Keeps the lower-level failure as InnerException.
    /// </summary>
    public CoordinateSystemException(string message, Exception innerException) : base(message, innerException)
    { }
}
