namespace AlvoLor.Domain.Exceptions;

/// <summary>
/// A well-formed coordinate system that has no definition.
/// </summary>
public class UnknownCoordinateSystemException : CoordinateSystemException
{
    public UnknownCoordinateSystemException(string authority, long code)
        : base($"Unknown coordinate system {authority}:{code}.")
    { }
}
