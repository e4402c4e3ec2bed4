/*
 * Contract for moving files between base-folder subfolders, listing files and building file names.
 * MoveFileToFolder keeps the original file name when newFileName is null.
 */
namespace AlvoLor.Application.Interfaces
{
    public interface IGisFilesManagement
    {
        string MoveFileToFolder(string file, string destinationFolder, string? newFileName = null);

        List<string> GetFilesInFolder(string folder);

        string GetDatedFileName(string file);

        string GetFileName(string filePath);

        string MoveToStagingFolder(string gisBasePath, string file);

        string MoveToRejectedFolder(string gisBasePath, string file);

        string MoveToHistoricFolder(string gisBasePath, string file);

        string MoveToProductionFolder(string gisBasePath, string file);
    }
}
