/*
 * Adds a non-null IncludeInEmail flag, defaulting to false, to the CaseIssue and
 * ProcessingCaseIssue tables, and Down removes it from both in reverse order.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(11)]
public class V011_AddIncludeInEmailColumn : Migration
{
    private const string LemmyCaseIssueTable = "CaseIssue";
    private const string ProcessingCaseIssueTable = "ProcessingCaseIssue";

    public override void Up()
    {
        // Each step checks for the table first, so a database without that table skips the step
        // instead of altering a missing table; the column check skips a flag that is already
        // there.
        if (Schema.Table(LemmyCaseIssueTable).Exists() && !Schema.Table(LemmyCaseIssueTable).Column("IncludeInEmail").Exists())
            Alter.Table(LemmyCaseIssueTable)
                .AddColumn("IncludeInEmail").AsBoolean().NotNullable().WithDefaultValue(false);

        if (Schema.Table(ProcessingCaseIssueTable).Exists() && !Schema.Table(ProcessingCaseIssueTable).Column("IncludeInEmail").Exists())
            Alter.Table(ProcessingCaseIssueTable)
                .AddColumn("IncludeInEmail").AsBoolean().NotNullable().WithDefaultValue(false);
    }

    public override void Down()
    {
        // Down repeats both checks, so it removes only a column that is actually present.
        if (Schema.Table(ProcessingCaseIssueTable).Exists() && Schema.Table(ProcessingCaseIssueTable).Column("IncludeInEmail").Exists())
            Delete.Column("IncludeInEmail").FromTable(ProcessingCaseIssueTable);

        if (Schema.Table(LemmyCaseIssueTable).Exists() && Schema.Table(LemmyCaseIssueTable).Column("IncludeInEmail").Exists())
            Delete.Column("IncludeInEmail").FromTable(LemmyCaseIssueTable);
    }
}
