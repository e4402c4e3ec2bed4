/*
 * Holds the fixed subfolder names under the GIS base folder, which GisFilesManagement combines
 * with that base path whenever it moves a file.
 */
namespace AlvoLor.Application.Common
{
    public static class Constants
    {
        public static class GisFolders
        {
            public const string WatchFolder = "watch";
            public const string StageFolder = "stage";
            public const string RejectedFolder = "rejected";
            public const string ProdFolder = "prod";
            public const string HistoryFolder = "history";
        }
    }
}
