/*
 * Creates three tables as migration 5: a Case table plus CaseAnswer and CaseIssue tables, which
 * both reference Case.Id. Each table is created only if it is missing, so a partly built schema
 * can be completed. Rollback removes the two child tables before Case, because their foreign keys
 * point at it.
 */
using FluentMigrator;

namespace AlvoLor.Infrastructure.Persistence.Migrations;

[Migration(5)]
public class V005_CaseTables : Migration
{
    private const string CaseTable = "Case";
    private const string CaseAnswerTable = "CaseAnswer";
    private const string CaseIssueTable = "CaseIssue";

    public override void Up()
    {
        if (Schema.Table(CaseTable).Exists() == false)
        {
            // Ids are database-generated identities. CreatedAt defaults to the server's current
            // local time, not UTC as in AreaOfInterest. ImportedAt, Status, Body and Matched have
            // no defaults, so every insert must provide them.
            Create.Table(CaseTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_case").Identity()
                .WithColumn("CaseNumber").AsString().Nullable()
                .WithColumn("CaseName").AsString().Nullable()
                .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("ImportedAt").AsDateTime().NotNullable()
                .WithColumn("Status").AsString().NotNullable()
                .WithColumn("Body").AsString().NotNullable()
                .WithColumn("Matched").AsBoolean().NotNullable();
        }

        if (Schema.Table(CaseAnswerTable).Exists() == false)
        {
            // CaseId must name an existing Case row. RecipientId and AnswerMeasure may be left
            // null.
            Create.Table(CaseAnswerTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_case_answer").Identity()
                .WithColumn("CaseId").AsInt32().NotNullable().ForeignKey("fk_case_answer_case", CaseTable, "Id")
                .WithColumn("RecipientId").AsGuid().Nullable()
                .WithColumn("AnswerMeasure").AsString().Nullable()
                .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime);
        }

        if (Schema.Table(CaseIssueTable).Exists() == false)
        {
            // Each issue row belongs to one case. Both error columns are nullable, so an issue may
            // be stored without a message or stack trace.
            Create.Table(CaseIssueTable)
                .WithColumn("Id").AsInt32().NotNullable().PrimaryKey("pk_case_issue").Identity()
                .WithColumn("CaseId").AsInt32().NotNullable().ForeignKey("fk_case_issue_case", CaseTable, "Id")
                .WithColumn("CreatedAt").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("ErrorMessage").AsString().Nullable()
                .WithColumn("ErrorStackTrace").AsString().Nullable();
        }
    }

    public override void Down()
    {
        // Drop order matters: deleting Case while CaseIssue or CaseAnswer still hold foreign keys
        // to it would fail.
        if (Schema.Table(CaseIssueTable).Exists())
        {
            Delete.Table(CaseIssueTable);
        }

        if (Schema.Table(CaseAnswerTable).Exists())
        {
            Delete.Table(CaseAnswerTable);
        }

        if (Schema.Table(CaseTable).Exists())
        {
            Delete.Table(CaseTable);
        }
    }
}
