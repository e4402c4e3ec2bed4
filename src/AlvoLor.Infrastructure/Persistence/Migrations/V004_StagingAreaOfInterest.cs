/*
 * Creates, as migration 4, a StagingAreaOfInterest table whose rows mirror AreaOfInterest fields.
 * Each row can link to an existing area and carries a ShouldDelete flag. Rollback drops the table.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(4)]
public class V004_StagingAreaOfInterest : Migration
{
    private const string Staging_table_name = "StagingAreaOfInterest";
    private const string Area_table_name = "AreaOfInterest";
    
    public override void Up()
    {
        Create.Table(Staging_table_name)
            .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_stagingAreaOfInterest")
            .WithColumn("Name").AsString().NotNullable()
            .WithColumn("LkAreaId").AsGuid().Nullable()
            .WithColumn("FilePath").AsString().NotNullable()
            .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentUTCDateTime)
            .WithColumn("BoundingBoxLocalCrs").AsString().NotNullable()
            .WithColumn("BoundingBox3006").AsString().NotNullable()
            .WithColumn("AreaOfInterestId").AsInt32().Nullable().ForeignKey("fk_staging_aoi_aoi", Area_table_name, "Id")
            .WithColumn("ShouldDelete").AsBoolean().NotNullable();
        
    }

    public override void Down()
    {
        // Dropping the table also removes its foreign key, so AreaOfInterest can then be dropped
        // by migration 3's Down.
        Delete.Table(Staging_table_name);
    }
}
