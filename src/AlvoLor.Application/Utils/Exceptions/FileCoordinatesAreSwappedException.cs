/*
 * Exception with a fixed message for geometry files whose X and Y axes are swapped.
 */
namespace AlvoLor.Application.Utils.Exceptions;

public class FileCoordinatesAreSwappedException : Exception
{
	public FileCoordinatesAreSwappedException() : base("The geometry in the file has swapped X and Y axis")
	{
	}
}
