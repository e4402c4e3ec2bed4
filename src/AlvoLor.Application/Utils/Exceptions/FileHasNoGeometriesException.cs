/*
 * Exception with a fixed message for files containing no geometries.
 */
namespace AlvoLor.Application.Utils.Exceptions;

public class FileHasNoGeometriesException : Exception
{
	public FileHasNoGeometriesException() : base("File has no geometries")
	{
	}
}
