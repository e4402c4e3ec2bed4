using AlvoLor.Infrastructure.Interfaces;
using FluentMigrator.Runner;

namespace AlvoLor.Infrastructure.Impl;

/// <summary>
/// Brings the database up to the newest migration.
/// </summary>
public class PersistenceMigrator(IMigrationRunner migrationRunner) : IPersistenceMigrator
{
    public void Migrate()
    {
        migrationRunner.MigrateUp();
    }
}
