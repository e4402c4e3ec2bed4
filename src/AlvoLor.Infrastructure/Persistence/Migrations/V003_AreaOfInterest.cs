/*
 * Creates the AreaOfInterest table as migration 3 and drops it on rollback. Migration 4's staging
 * table points a foreign key at this table's Id, so this migration has to run first.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(3)]
public class V003_AreaOfInterest : Migration
{
    public override void Up()
    {
        if (Schema.Table("AreaOfInterest").Exists() == false)
        {
            // Id has no Identity, so every insert must supply its own key. CreatedAt and UpdatedAt
            // get the database's current UTC time only when an insert leaves them out; nothing
            // here changes UpdatedAt on later updates.
            Create.Table("AreaOfInterest")
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_areaOfInterest")
                .WithColumn("Name").AsString().NotNullable()
                .WithColumn("LkAreaId").AsGuid().NotNullable()
                .WithColumn("FilePath").AsString().NotNullable()
                .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentUTCDateTime)
                .WithColumn("UpdatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentUTCDateTime)
                .WithColumn("BoundingBoxLocalCrs").AsString().Nullable()
                .WithColumn("BoundingBox3006").AsString().Nullable();
        }
    }

    public override void Down()
    {
        if (Schema.Table("AreaOfInterest").Exists())
        {
            Delete.Table("AreaOfInterest");
        }
    }
}
