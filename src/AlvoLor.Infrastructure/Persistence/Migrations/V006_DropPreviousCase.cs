/*
 * Removes the PreviousCase table if it is present, and on rollback recreates it with only a string
 * primary-key column.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(6)]
public class V006_DropPreviousCase : Migration
{
    private const string PreviousCaseTable = "PreviousCase";

    public override void Up()
    {
        if (Schema.Table(PreviousCaseTable).Exists())
            Delete.Table(PreviousCaseTable);
    }

    public override void Down()
    {
        // The existence check makes Down do nothing when the table is already there.
        if (!Schema.Table(PreviousCaseTable).Exists())
            Create.Table(PreviousCaseTable)
                .WithColumn("PreviousCaseId").AsString().NotNullable().PrimaryKey();
    }
}
