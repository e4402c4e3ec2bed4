/*
 * Swaps the Case table's Body column for a Geometry column, and Down swaps them back; both
 * directions add the new column before dropping the old one.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(10)]
public class V010_ReplaceBodyWithGeometry : Migration
{
    private const string CaseTable = "Case";

    public override void Up()
    {
        // Existing rows get an empty Geometry; nothing from Body is copied into it.
        if (!Schema.Table(CaseTable).Column("Geometry").Exists())
            Alter.Table(CaseTable)
                .AddColumn("Geometry").AsString().NotNullable().WithDefaultValue(string.Empty);

        if (Schema.Table(CaseTable).Column("Body").Exists())
            Delete.Column("Body").FromTable(CaseTable);
    }

    public override void Down()
    {
        if (!Schema.Table(CaseTable).Column("Body").Exists())
            Alter.Table(CaseTable)
                .AddColumn("Body").AsString().NotNullable().WithDefaultValue(string.Empty);

        if (Schema.Table(CaseTable).Column("Geometry").Exists())
            Delete.Column("Geometry").FromTable(CaseTable);
    }
}
