namespace AlvoLor.Domain.Exceptions;

/// <summary>
/// A successful Lk response whose body is missing or can't be read.
/// </summary>
public class ResponseBodyException : Exception
{
    public ResponseBodyException(string message) : base(message)
    { }
}
