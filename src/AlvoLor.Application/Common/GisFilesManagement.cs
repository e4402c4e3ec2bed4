/*
 * Moves GIS files between subfolders of one base folder, with one File.Move per call. Each of the
 * four MoveTo methods joins the base path with a name from Constants.GisFolders and then calls
 * MoveFileToFolder. Moves into rejected and history also rename the file with a timestamp from the
 * injected IDateTimeProvider, while moves into staging and production keep the original name.
 */
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Common;

namespace AlvoLor.Application.Common
{
    public class GisFilesManagement : IGisFilesManagement
    {
        IDateTimeProvider _dateTimeProvider;

        public GisFilesManagement(IDateTimeProvider dateTimeProvider)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Keeps the source file name unless newFileName is given. File.Move throws if the
        /// destination folder is missing or already holds a file with that name. The method returns
        /// the new full path so callers can keep tracking the file.
        /// </summary>
        public string MoveFileToFolder(string file, string destinationFolder, string? newFileName = null)
        {
            var fileName = Path.GetFileName(file);

            var destinationFilePath = Path.Combine(destinationFolder, newFileName ?? fileName);

            File.Move(file, destinationFilePath);

            return destinationFilePath;
        }


        /// <summary>
        /// Lists only the folder's top-level files, as full paths, in no guaranteed order; ToList
        /// reads them all at once.
        /// </summary>
        public List<string> GetFilesInFolder(string folder)
        {
            return Directory.EnumerateFiles(folder).ToList();
        }

        /// <summary>
        /// Puts local time before the extension, so roads.gpkg becomes roads.&lt;stamp&gt;.gpkg,
        /// with dots between the time parts. Two moves of the same name within one second produce
        /// the same name.
        /// </summary>
        public string GetDatedFileName(string file)
        {
            var fileInfo = new FileInfo(file);

            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);

            return $"{fileNameWithoutExtension}.{_dateTimeProvider.Now.ToString("yyyy-MM-ddTHH.mm.ss")}{fileInfo.Extension}";
        }

        public string GetFileName(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        public string MoveToStagingFolder(string gisBasePath, string file)
        {
            var stagingFolder = Path.Combine(gisBasePath, Constants.GisFolders.StageFolder);

            return MoveFileToFolder(file, stagingFolder);
        }

        public string MoveToRejectedFolder(string gisBasePath, string file)
        {
            var rejectedFolder = Path.Combine(gisBasePath, Constants.GisFolders.RejectedFolder);

            var newFileName = GetDatedFileName(file);

            return MoveFileToFolder(file, rejectedFolder, newFileName);
        }

        public string MoveToHistoricFolder(string gisBasePath, string file)
        {
            var historyFolder = Path.Combine(gisBasePath, Constants.GisFolders.HistoryFolder);

            var newFileName = GetDatedFileName(file);

            return MoveFileToFolder(file, historyFolder, newFileName);
        }

        public string MoveToProductionFolder(string gisBasePath, string file)
        {
            var productionFolder = Path.Combine(gisBasePath, Constants.GisFolders.ProdFolder);

            return MoveFileToFolder(file, productionFolder);
        }
    }
}
