/*
 * Tests whether a folder is writable by creating and deleting a probe subfolder, returning false
 * on any exception.
 */
namespace AlvoLor.Application.Utils;

public static class FileHelpers
{
	public static bool CheckIfWriteAccessToPath(string folderPath)
	{
		var path = Path.Combine(folderPath, "le-test");
		try
		{
			Directory.CreateDirectory(path);
			Directory.Delete(path);

			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
