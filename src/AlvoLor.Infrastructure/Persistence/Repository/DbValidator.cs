using AlvoLor.Application.Interfaces.Persistence;
using Microsoft.Data.Sqlite;

namespace AlvoLor.Infrastructure.Persistence.Repository;

public class DbValidator : IDbValidator
{
    /// <summary>
    /// Returns false only for SqliteException; other failures propagate to the caller.
    /// </summary>
    public bool CanIAccessTheDb(string dbPath)
    {
        // With the default mode a missing file is created, so success shows the path is openable
        // rather than that the database already existed.
        var builder = new SqliteConnectionStringBuilder($"Data Source={dbPath};");

        // Force a brand-new physical connection instead of a pooled one.
        builder.Pooling = false;

        using var connection = new SqliteConnection(builder.ToString());

        try
        {
            // Use the synchronous open instead of the async overload
            connection.Open();
            return true;
        }
        catch (SqliteException)
        {
            return false;
        }
    }
}
