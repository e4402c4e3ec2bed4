/*
 * Creates the ProcessingCase table and two child tables, recipients and issues, each linked to it
 * by a CaseId foreign key. Up creates the parent first so the foreign keys have a target, and Down
 * drops the children before the parent so no key still points at it. Each table is guarded by an
 * existence check, so a rerun skips tables that are already there.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(8)]
public class V008_ProcessingCaseTables : Migration
{
    private const string ProcessingCaseTable = "ProcessingCase";
    private const string ProcessingCaseRecipientTable = "ProcessingCaseRecipient";
    private const string ProcessingCaseIssueTable = "ProcessingCaseIssue";

    public override void Up()
    {
        if (!Schema.Table(ProcessingCaseTable).Exists())
        {
            // ImportedAt and CreatedAt have no default, so every insert must supply them.
            Create.Table(ProcessingCaseTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_processing_case").Identity()
                .WithColumn("CaseNumber").AsString().NotNullable()
                .WithColumn("ImportedAt").AsDateTime().NotNullable()
                .WithColumn("CreatedAt").AsDateTime().NotNullable()
                .WithColumn("Body").AsString(int.MaxValue).NotNullable();

            // A case number may appear on only one ProcessingCase row; the constraint sits inside
            // the guard, so it is not added when the table already existed.
            Create.UniqueConstraint("uq_processing_case_case_number")
                .OnTable(ProcessingCaseTable).Column("CaseNumber");
        }

        if (!Schema.Table(ProcessingCaseRecipientTable).Exists())
        {
            // The four flags default to false, so an insert needs only CaseId and RecipientId, and
            // the two text columns may stay null.
            Create.Table(ProcessingCaseRecipientTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_processing_case_recipient").Identity()
                .WithColumn("CaseId").AsInt32().NotNullable()
                    .ForeignKey("fk_processingcaserecipient_processingcase", ProcessingCaseTable, "Id")
                .WithColumn("RecipientId").AsGuid().NotNullable()
                .WithColumn("IsTaken").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("IsAnswered").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("IsMatched").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("HasIssues").AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn("AnswerMeasure").AsString().Nullable()
                .WithColumn("MatchedAreaName").AsString().Nullable();

            // Indexes on CaseId and RecipientId support finding recipients by case and cases by
            // recipient.
            Create.Index("ix_processing_case_recipient_case_id")
                .OnTable(ProcessingCaseRecipientTable).OnColumn("CaseId");

            Create.Index("ix_processing_case_recipient_recipient_id")
                .OnTable(ProcessingCaseRecipientTable).OnColumn("RecipientId");
        }

        if (!Schema.Table(ProcessingCaseIssueTable).Exists())
        {
            // CreatedAt takes the database's current time when an insert leaves it out.
            Create.Table(ProcessingCaseIssueTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_processing_case_issue").Identity()
                .WithColumn("CaseId").AsInt32().NotNullable()
                    .ForeignKey("fk_processingcaseissue_processingcase", ProcessingCaseTable, "Id")
                .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("ErrorMessage").AsString().Nullable()
                .WithColumn("ErrorStackTrace").AsString(int.MaxValue).Nullable();

            Create.Index("ix_processing_case_issue_case_id")
                .OnTable(ProcessingCaseIssueTable).OnColumn("CaseId");
        }
    }

    public override void Down()
    {
        if (Schema.Table(ProcessingCaseIssueTable).Exists()) Delete.Table(ProcessingCaseIssueTable);
        if (Schema.Table(ProcessingCaseRecipientTable).Exists()) Delete.Table(ProcessingCaseRecipientTable);
        if (Schema.Table(ProcessingCaseTable).Exists()) Delete.Table(ProcessingCaseTable);
    }
}
