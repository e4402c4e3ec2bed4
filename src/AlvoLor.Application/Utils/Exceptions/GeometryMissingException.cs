/*
 * Exception with a caller-supplied message for when a geometry is missing.
 */
namespace AlvoLor.Application.Utils.Exceptions;

public class GeometryMissingException : Exception
{
	public GeometryMissingException(string message) : base(message)
	{
	}
}
