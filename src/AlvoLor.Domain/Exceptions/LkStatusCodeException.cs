using System.Net;

namespace AlvoLor.Domain.Exceptions;

/// <summary>
/// An Lk response with a non-success status code, other than 500.
/// </summary>
public class LkStatusCodeException : Exception
{
    public LkStatusCodeException(HttpStatusCode statusCode, string body)
        : base($"Request failed with status code {(int)statusCode}. Error: {body}")
    { }
}
