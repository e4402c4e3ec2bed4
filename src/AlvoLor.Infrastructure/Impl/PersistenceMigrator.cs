using AlvoLor.Infrastructure.Interfaces;
using FluentMigrator.Runner;

namespace AlvoLor.Infrastructure.Impl;

/// <summary>
/// Brings the database up to the newest migration.
/// </summary>
public class PersistenceMigrator : IPersistenceMigrator
{
    private readonly IMigrationRunner _migrationRunner;

    public PersistenceMigrator(IMigrationRunner migrationRunner)
    {
        _migrationRunner = migrationRunner;
    }

    public void Migrate()
    {
        _migrationRunner.MigrateUp();
    }
}
