/*
 * Adds a PreviousCase table, as FluentMigrator version 2, holding only a non-null string primary
 * key, and drops it again on rollback.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(2)]
public class V002_CurrentCase : Migration
{
    public override void Up()
    {
        // The existence check lets Up succeed on a database that already has this table, instead
        // of failing on a duplicate create.
        if (Schema.Table("PreviousCase").Exists() == false)
        {
            Create.Table("PreviousCase")
                .WithColumn("PreviousCaseId").AsString().NotNullable().PrimaryKey();;
        }
    }

    public override void Down()
    {
        if (Schema.Table("PreviousCase").Exists())
        {
            Delete.Table("PreviousCase");
        }
    }
}
