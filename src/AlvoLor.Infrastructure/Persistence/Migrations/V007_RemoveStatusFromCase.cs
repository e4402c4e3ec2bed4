/*
 * Drops the Status column from Case when it exists, and rolling back re-adds it as a non-null
 * string.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(7)]
public class V007_RemoveStatusFromCase : Migration
{
    private const string CaseTable = "Case";

    public override void Up()
    {
        if (Schema.Table(CaseTable).Column("Status").Exists())
            Delete.Column("Status").FromTable(CaseTable);
    }

    public override void Down()
    {
        // The empty-string default gives existing rows a value, so the non-null column can be
        // added to a populated table.
        if (!Schema.Table(CaseTable).Column("Status").Exists())
            Alter.Table(CaseTable)
                .AddColumn("Status").AsString().NotNullable().WithDefaultValue(string.Empty);
    }
}
