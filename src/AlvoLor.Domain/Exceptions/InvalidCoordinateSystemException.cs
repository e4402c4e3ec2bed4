namespace AlvoLor.Domain.Exceptions;

/// <summary>
/// A coordinate system name that is not of the form "EPSG:code" or a bare code.
/// </summary>
public class InvalidCoordinateSystemException : CoordinateSystemException
{
    public InvalidCoordinateSystemException(string message) : base(message)
    { }
}
