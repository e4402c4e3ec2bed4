namespace AlvoLor.Application.Interfaces.Persistence
{
    public interface IDbValidator
    {
        /// <summary>
        /// Quick and dirty validation on that the database.db file IS there, not on if it is the correct file
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        bool CanIAccessTheDb(string dbPath);
    }
}
