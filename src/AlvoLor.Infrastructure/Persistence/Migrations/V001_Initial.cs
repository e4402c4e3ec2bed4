using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

/// <summary>
/// Version 1 is recorded in the runner's version table; renumbering it would make an existing
/// database run it again.
/// </summary>
[Migration(1)]
public class V001_Initial : Migration
{
    /// <summary>
    /// Defines the operations to apply the database schema changes for migration 001.
    /// </summary>
    /// <remarks>This method is called by the FluentMigrator framework to create the "AppInfo" table with the
    /// appropriate schema if it does not already exist. It should not be called directly. The method ensures that the
    /// "AppInfo" table includes a primary key, identity, key column (which is not nullable and indexed), a
    /// nullable value column, and a created-at column that defaults to the current UTC date and time.</remarks>
    public override void Up()
    {
        // The existence check lets this run against a database where AppInfo was already created
        // outside the migrations.
        if (!Schema.Table("AppInfo").Exists())
        {
            Create.Table("AppInfo")
                .WithColumn("Id").AsInt32().PrimaryKey().Identity()
                .WithColumn("Key").AsString(128).NotNullable().Indexed()
                .WithColumn("Value").AsString(1024).Nullable()
                .WithColumn("CreatedUtc").AsDateTime().NotNullable()
                .WithDefault(SystemMethods.CurrentUTCDateTime);
        }
    }

    public override void Down()
    {
        // Down drops the table together with all its rows.
        if (Schema.Table("AppInfo").Exists())
        {
            Delete.Table("AppInfo");
        }
    }
}
