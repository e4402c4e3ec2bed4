/*
 * Tells EF Core which table each entity lives in and how the case entities link up. A handled case
 * owns its issues, and a case in progress owns its recipients and issues, all three through a
 * CaseId column. A case in progress also keeps its whole Lk case as one JSON text column, so
 * loading the row rebuilds the CableOwnerCase with its inquiries and recipients without separate
 * tables for them.
 */
using System.Text.Json;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Models.Case;
using Microsoft.EntityFrameworkCore;

namespace AlvoLor.Infrastructure.Persistence.Data;

/// <summary>
/// Maps the entities onto the tables that the migrations create; the migrations alone make the
/// schema.
/// </summary>
public class LemmyDbContext : DbContext
{
    public LemmyDbContext(DbContextOptions<LemmyDbContext> options) : base(options)
    {
    }

    public DbSet<AreaOfInterest> AreaOfInterests => Set<AreaOfInterest>();
    public DbSet<StagingAreaOfInterest> StagingAreaOfInterests => Set<StagingAreaOfInterest>();
    public DbSet<LemmyCase> LemmyCases => Set<LemmyCase>();
    public DbSet<ProcessingCase> ProcessingCases => Set<ProcessingCase>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AreaOfInterest>().ToTable("AreaOfInterest");
        modelBuilder.Entity<StagingAreaOfInterest>().ToTable("StagingAreaOfInterest");

        modelBuilder.Entity<LemmyCase>(lemmyCase =>
        {
            lemmyCase.ToTable("Case");
            // No class has a CaseId property, so EF Core keeps it as a shadow property that ties
            // each CaseIssue row to its case.
            lemmyCase.HasMany(c => c.CaseIssues).WithOne().HasForeignKey("CaseId");
        });
        modelBuilder.Entity<CaseIssue>().ToTable("CaseIssue");

        // With the default JsonSerializerOptions, property names are matched case-sensitively, so
        // renaming a CableOwnerCase property stops Body rows that were already stored from filling
        // it.
        modelBuilder.Entity<ProcessingCase>(processingCase =>
        {
            processingCase.ToTable("ProcessingCase");
            // The case is kept whole as JSON in Body.
            processingCase.Property(c => c.CableOwnerCase)
                .HasColumnName("Body")
                .HasConversion(
                    c => JsonSerializer.Serialize(c, JsonSerializerOptions.Default),
                    body => JsonSerializer.Deserialize<CableOwnerCase>(body, JsonSerializerOptions.Default)!);
            // Recipients and issues are removed with their case.
            processingCase.HasMany(c => c.Recipients).WithOne().HasForeignKey("CaseId").OnDelete(DeleteBehavior.Cascade);
            processingCase.HasMany(c => c.Issues).WithOne().HasForeignKey("CaseId").OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<ProcessingCaseRecipient>().ToTable("ProcessingCaseRecipient");
        modelBuilder.Entity<ProcessingCaseIssue>().ToTable("ProcessingCaseIssue");
    }
}
