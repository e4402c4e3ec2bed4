/*
 * Adds IsChecked and Comment columns to ProcessingCaseRecipient, each only when it is missing, and
 * Down removes them in reverse order.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(9)]
public class V009_AddProcessingCaseRecipientColumns : Migration
{
    private const string ProcessingCaseRecipientTable = "ProcessingCaseRecipient";

    public override void Up()
    {
        // The false default fills existing rows, so the non-null column can be added to a
        // populated table.
        if (!Schema.Table(ProcessingCaseRecipientTable).Column("IsChecked").Exists())
            Alter.Table(ProcessingCaseRecipientTable)
                .AddColumn("IsChecked").AsBoolean().NotNullable().WithDefaultValue(false);

        // Comment is nullable, so existing rows need no default.
        if (!Schema.Table(ProcessingCaseRecipientTable).Column("Comment").Exists())
            Alter.Table(ProcessingCaseRecipientTable)
                .AddColumn("Comment").AsString().Nullable();
    }

    public override void Down()
    {
        if (Schema.Table(ProcessingCaseRecipientTable).Column("Comment").Exists())
            Delete.Column("Comment").FromTable(ProcessingCaseRecipientTable);

        if (Schema.Table(ProcessingCaseRecipientTable).Column("IsChecked").Exists())
            Delete.Column("IsChecked").FromTable(ProcessingCaseRecipientTable);
    }
}
