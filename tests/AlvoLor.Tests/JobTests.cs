/*
 * Each test starts the service through LamService with sample Lk data, drops files into the watch
 * folder under GisFolder, and runs the jobs. SyncAreas and CheckApprovals return how many items
 * they handled, and Run resolves any other handler from the container. Area files move from watch
 * to stage, then to prod on approval; replaced or deleted files go to history and refused ones to
 * rejected. Results are read from the service's database with lam.Query and from lam.Lk, which
 * keeps the areas, answers and notifications the service sent.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using AlvoLor.Application.Interfaces.Handlers;

namespace AlvoLor.Tests;

/// <summary>
/// Each scheduled job, through its handler as the service's container builds it, against the Lk
/// API stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// ShouldDelete reads 0 for a staged new or changed area and 1 for a staged deletion.
    /// </summary>
    private const string StagedAreas = "SELECT Name, ShouldDelete FROM StagingAreaOfInterest";
    private const string Areas = "SELECT Name, FilePath FROM AreaOfInterest";

    /// <summary>
    /// Leaves cable-area live. The sample Lk data answers its swap with an approval, so sync and
    /// then approval move the file to prod.
    /// </summary>
    private static async Task<LamService> StartWithAreaInProd(JsonObject? lkData = null, Action<JsonObject>? settings = null, DateTime? utcNow = null)
    {
        var lam = await LamService.StartAsync(lkData, settings, utcNow);
        lam.DropInWatch("cable-area.gpkg");
        await lam.SyncAreas();
        await lam.CheckApprovals();
        return lam;
    }

    [Fact]
    public async Task AreaSync_SendsTheSquaredAreaToLkAndStagesTheFile()
    {
        await using var lam = await LamService.StartAsync();
        lam.DropInWatch("cable-area.gpkg");

        Assert.Equal(1, await lam.SyncAreas());

        Assert.Equal(["cable-area.gpkg"], lam.Files("stage"));
        Assert.Empty(lam.Files("watch"));
        // The area takes the file's name without its extension.
        Assert.Equal([["cable-area", 0L]], lam.Query(StagedAreas));
        var area = Assert.Single(lam.Lk.Areas.Values);
        Assert.Equal("cable-area", area.Name);
        // 1 km squares in SWEREF 99 TM: every corner lies on the kilometre grid.
        var corners = JsonNode.Parse(area.StagedGeometry!)!.AsArray()
            .SelectMany(polygon => polygon!["coordinates"]![0]!.AsArray())
            .SelectMany(corner => corner!.AsArray().Select(c => c!.GetValue<double>()))
            .ToList();
        // Without this check, Assert.All would pass on an empty list.
        Assert.NotEmpty(corners);
        Assert.All(corners, c => Assert.Equal(0, c % 1000));
    }

    [Fact]
    public async Task AreaSyncAndAnswerCases_WorkInALocalCoordinateSystem()
    {
        // EPSG:3011 is one of the local SWEREF 99 systems. The dropped file holds the same data
        // stored in that system, under the usual name.
        await using var lam = await LamService.StartAsync(changeSettings: s => s["Lam"]!["CoordinateSystem"] = "EPSG:3011");
        lam.DropInWatch("cable-area.gpkg", source: "cable-area-3011.gpkg");
        await lam.SyncAreas();
        await lam.CheckApprovals();

        // The squares sent to Lk lie on the SWEREF 99 TM kilometre grid, as with a SWEREF 99 TM file.
        var squares = JsonNode.Parse(Assert.Single(lam.Lk.Areas.Values).LiveGeometry!)!.AsArray();
        Assert.All(squares, polygon => Assert.All(polygon!["coordinates"]![0]!.AsArray(),
            corner => Assert.Equal(0, corner![0]!.GetValue<double>() % 1000)));

        await lam.AnswerCases();

        // Case matching gives the same results as with the SWEREF 99 TM file in
        // AnswerCases_RepliesWhereNoAreaIsHitAndHandsTheRestToManualReview.
        Assert.Equal(
            [["2026-000101", 1L], ["2026-000102", 0L], ["2026-000103", 1L]],
            lam.Query("SELECT CaseNumber, Matched FROM \"Case\" ORDER BY CaseNumber"));
    }

    [Fact]
    public async Task AreaSync_AnAreaThatLkSwapsAtOnceGoesStraightToProd()
    {
        var lkData = LamService.SampleLkData();
        // With this flag Lk makes a new area live without review, so sync skips stage and approval
        // and moves the file straight to prod.
        lkData["acceptNewAreasWithoutReview"] = true;
        await using var lam = await LamService.StartAsync(lkData);
        lam.DropInWatch("cable-area.gpkg");

        await lam.SyncAreas();

        Assert.Equal(["cable-area.gpkg"], lam.Files("prod"));
        Assert.Empty(lam.Query(StagedAreas));
        Assert.Equal("cable-area", Assert.Single(lam.Query(Areas))[0]);
    }

    [Fact]
    public async Task AreaSync_RejectsAFileThatIsNoGeoPackageAndNotifies()
    {
        await using var lam = await LamService.StartAsync();
        // Empty JSON under a name that is not a GeoPackage.
        File.WriteAllText(Path.Combine(lam.GisFolder, "watch", "areas.json"), "{}");

        // A refused file is not counted.
        Assert.Equal(0, await lam.SyncAreas());

        // The rejected copy starts with the file's base name; the test does not fix the rest of
        // its name.
        Assert.StartsWith("areas.", Assert.Single(lam.Files("rejected")));
        // Lk gets a notification about the refused file, and no area.
        Assert.Equal("Area file has issues", Assert.Single(lam.Lk.Notifications)["Header"]!.ToString());
        Assert.Empty(lam.Lk.Areas);
    }

    [Fact]
    public async Task AreaApproval_AnApprovedSwapMovesTheFileToProdAndStoresTheArea()
    {
        await using var lam = await LamService.StartAsync();
        lam.DropInWatch("cable-area.gpkg");
        await lam.SyncAreas();

        Assert.Equal(1, await lam.CheckApprovals());

        Assert.Equal(["cable-area.gpkg"], lam.Files("prod"));
        Assert.Empty(lam.Query(StagedAreas));
        // FilePath holds the full path in prod.
        Assert.Equal(Path.Combine(lam.GisFolder, "prod", "cable-area.gpkg"), Assert.Single(lam.Query(Areas))[1]);
        Assert.NotNull(Assert.Single(lam.Lk.Areas.Values).LiveGeometry);
    }

    [Fact]
    public async Task AreaApproval_AnUnansweredSwapWaitsAndARejectedOneIsRejected()
    {
        var lkData = LamService.SampleLkData();
        // An empty answers object leaves the swap unanswered, which maps to StillWaitingForAnswer.
        lkData["administratorAnswers"] = new JsonObject();
        await using var lam = await LamService.StartAsync(lkData);
        lam.DropInWatch("cable-area.gpkg");
        await lam.SyncAreas();

        // A swap that is still waiting counts as nothing handled, and its file stays in stage.
        Assert.Equal(0, await lam.CheckApprovals());
        Assert.Equal(["cable-area.gpkg"], lam.Files("stage"));

        lam.Lk.AdministratorAnswers["cable-area"] = "Rejected";
        // The rejection counts as handled: the file goes to rejected, and the area leaves both the
        // database and Lk.
        Assert.Equal(1, await lam.CheckApprovals());

        Assert.Empty(lam.Files("stage"));
        Assert.StartsWith("cable-area.", Assert.Single(lam.Files("rejected")));
        Assert.Empty(lam.Query(StagedAreas));
        Assert.Empty(lam.Query(Areas));
        Assert.Empty(lam.Lk.Areas);
    }

    [Fact]
    public async Task AreaSyncAndApproval_ANewFileForAnAreaInProdUpdatesItInLk()
    {
        await using var lam = await StartWithAreaInProd();
        var lkArea = Assert.Single(lam.Lk.Areas.Values);
        var oldBox = Assert.Single(lam.Query("SELECT BoundingBox3006 FROM AreaOfInterest"))[0];
        // The same area name, in a file with another extension, with another geometry: the polygon
        // without the line.
        lam.DropInWatch("cable-area.GPKG");
        LamService.Query(Path.Combine(lam.GisFolder, "watch", "cable-area.GPKG"), "DELETE FROM cable_area WHERE fid = 2");

        Assert.Equal(1, await lam.SyncAreas());

        Assert.Equal(["cable-area.GPKG"], lam.Files("stage"));
        Assert.NotNull(Assert.Single(lam.Lk.Areas.Values).StagedGeometry);
        // The staging row reuses the Lk id of the live area, so the change updates that area
        // rather than adding another.
        var staged = Assert.Single(lam.Query("SELECT LkAreaId, BoundingBox3006 FROM StagingAreaOfInterest"));
        Assert.Equal(lkArea.Id, Guid.Parse((string)staged[0]));
        // With the line gone the bounding box shrinks, so it differs from the live one.
        Assert.NotEqual(oldBox, staged[1]);

        Assert.Equal(1, await lam.CheckApprovals());

        // The new file replaces the old one in prod and the old one moves to history. The area row
        // takes the staged box and the new path.
        Assert.Equal(["cable-area.GPKG"], lam.Files("prod"));
        Assert.StartsWith("cable-area.", Assert.Single(lam.Files("history")));
        Assert.Empty(lam.Query(StagedAreas));
        Assert.Equal([staged[1], Path.Combine(lam.GisFolder, "prod", "cable-area.GPKG")],
            Assert.Single(lam.Query("SELECT BoundingBox3006, FilePath FROM AreaOfInterest")));
    }

    [Fact]
    public async Task AreaSyncAndApproval_ATextFileNamedLikeAnAreaDeletesIt()
    {
        await using var lam = await StartWithAreaInProd();
        // An empty .txt file named like a live area asks for that area's deletion.
        File.WriteAllText(Path.Combine(lam.GisFolder, "watch", "cable-area.txt"), "");

        Assert.Equal(1, await lam.SyncAreas());
        Assert.Equal([["cable-area", 1L]], lam.Query(StagedAreas));
        Assert.True(Assert.Single(lam.Lk.Areas.Values).DeletionRequested);

        // An approved deletion maps to Deletion: the area leaves the database, prod and Lk.
        Assert.Equal(1, await lam.CheckApprovals());

        Assert.Empty(lam.Query(Areas));
        Assert.Empty(lam.Query(StagedAreas));
        Assert.Empty(lam.Files("prod"));
        Assert.Equal(2, lam.Files("history").Length);
        Assert.Empty(lam.Lk.Areas);
    }

    [Fact]
    public async Task AreaSync_ADeletionOfAnUnknownAreaIsRejected()
    {
        await using var lam = await LamService.StartAsync();
        // No area has that name, so the deletion request is refused and not counted.
        File.WriteAllText(Path.Combine(lam.GisFolder, "watch", "no-such-area.txt"), "");

        Assert.Equal(0, await lam.SyncAreas());

        Assert.StartsWith("no-such-area.", Assert.Single(lam.Files("rejected")));
        Assert.Empty(lam.Query(StagedAreas));
    }

    [Fact]
    public async Task AnswerCases_RepliesWhereNoAreaIsHitAndHandsTheRestToManualReview()
    {
        await using var lam = await StartWithAreaInProd();

        await lam.AnswerCases();

        // The one recipient of the sample cases.
        var recipient = "3f0f5c1e-2a8b-4d57-9c61-0b2e7d4a9f13";
        // Case 101 hits cable-area and goes to manual review; case 102 hits no area and gets a
        // no-interest reply.
        Assert.Equal("manual review", lam.Lk.Answers[("2026-000101", recipient)].Outcome);
        Assert.Equal("replied: no interest", lam.Lk.Answers[("2026-000102", recipient)].Outcome);
        // Case 103 hits cable-area and names an area that the owner doesn't have.
        Assert.Equal("manual review", lam.Lk.Answers[("2026-000103", recipient)].Outcome);
        // Matched is 1 for the cases that hit an area.
        Assert.Equal(
            [["2026-000101", 1L], ["2026-000102", 0L], ["2026-000103", 1L]],
            lam.Query("SELECT CaseNumber, Matched FROM \"Case\" ORDER BY CaseNumber"));
        // The missing area is stored as one issue of case 103, flagged for the email report.
        var issue = Assert.Single(lam.Query("SELECT ErrorMessage, IncludeInEmail FROM CaseIssue"));
        Assert.Contains("'old-area' not found", (string)issue[0]);
        Assert.Equal(1L, issue[1]);
        // Both processing tables are empty once every case is stored.
        Assert.Empty(lam.Query("SELECT ErrorMessage, ErrorStackTrace FROM ProcessingCaseIssue"));
        Assert.Empty(lam.Query("SELECT * FROM ProcessingCase"));

        // The next run continues after the newest stored case and finds nothing new.
        await lam.AnswerCases();
        // Still three cases, so none was stored twice.
        Assert.Equal(3, lam.Query("SELECT * FROM \"Case\"").Count);
    }

    [Fact]
    public async Task AnswerCases_ACaseThatFailsMidwayIsRetriedOnTheNextRun()
    {
        // Case 101 is checked against far-area (the line alone, which it doesn't hit) before cable-area.
        var lkData = LamService.SampleLkData();
        lkData["administratorAnswers"]!["far-area"] = "Approved";
        // Gives case 101's recipient both areas, far-area first.
        lkData["cases"]![0]!["recipients"]![0]!["areaNames"] = "far-area, cable-area";
        await using var lam = await StartWithAreaInProd(lkData);
        lam.DropInWatch("far-area.gpkg");
        // far-area keeps only the cable line (fid 2).
        LamService.Query(Path.Combine(lam.GisFolder, "watch", "far-area.gpkg"), "DELETE FROM cable_area WHERE fid = 1");
        await lam.SyncAreas();
        await lam.CheckApprovals();
        var areaFile = Path.Combine(lam.GisFolder, "prod", "cable-area.gpkg");
        // With the live cable-area file moved away, each case fails when it is checked against
        // that area.
        File.Move(areaFile, areaFile + ".away");

        await lam.AnswerCases();

        // No case is stored as done, and each stays in ProcessingCase with one issue, although Lk
        // has marked every answer as taken.
        Assert.Empty(lam.Query("SELECT * FROM \"Case\""));
        Assert.Equal(3, lam.Query("SELECT * FROM ProcessingCase").Count);
        Assert.Equal(3, lam.Query("SELECT * FROM ProcessingCaseIssue").Count);
        Assert.All(lam.Lk.Answers.Values, answer => Assert.True(answer.Taken));

        // With the file back, the next run finishes all three cases and empties ProcessingCase.
        File.Move(areaFile + ".away", areaFile, overwrite: true);
        await lam.AnswerCases();

        Assert.Empty(lam.Query("SELECT * FROM ProcessingCase"));
        Assert.Equal(
            [["2026-000101", 1L], ["2026-000102", 0L], ["2026-000103", 1L]],
            lam.Query("SELECT CaseNumber, Matched FROM \"Case\" ORDER BY CaseNumber"));
        Assert.Equal("replied: no interest", lam.Lk.Answers[("2026-000102", "3f0f5c1e-2a8b-4d57-9c61-0b2e7d4a9f13")].Outcome);
        Assert.Equal("manual review", lam.Lk.Answers[("2026-000101", "3f0f5c1e-2a8b-4d57-9c61-0b2e7d4a9f13")].Outcome);
    }

    [Fact]
    public async Task AnswerCases_FetchesFromTheStartDateWhateverTheCulture()
    {
        await using var lam = await StartWithAreaInProd(settings: s => s["CaseHandling"]!["CaseStartDate"] = "2026-12-02");
        // The culture is restored in finally, so no later test in the process runs under en-GB.
        var culture = CultureInfo.CurrentCulture;
        // Day first: 02/12/2026.
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            await lam.AnswerCases();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // Only the cases from the start date on are fetched; case 101 is not.
        Assert.Equal([["2026-000102"], ["2026-000103"]], lam.Query("SELECT CaseNumber FROM \"Case\" ORDER BY CaseNumber"));
    }

    [Fact]
    public async Task ClearCases_DeletesCasesPastTheirAgeWithTheirIssues()
    {
        await using var lam = await StartWithAreaInProd();
        await lam.AnswerCases();
        // Moves the import time of every case but 101 sixty days back, past the age limit.
        lam.Query("UPDATE \"Case\" SET ImportedAt = @old WHERE CaseNumber <> @kept", ("@old", DateTime.UtcNow.AddDays(-60)), ("@kept", "2026-000101"));

        // Run builds the handler from the service's container and returns its result, here the
        // number of deleted cases.
        Assert.Equal(2, await lam.Run<IClearCasesHandler, int>(h => h.Handle(CancellationToken.None)));

        Assert.Equal("2026-000101", Assert.Single(lam.Query("SELECT CaseNumber FROM \"Case\""))[0]);
        // The one issue belonged to case 103 and is deleted with it.
        Assert.Empty(lam.Query("SELECT * FROM CaseIssue"));
    }

    [Fact]
    public async Task ClearCases_KeepsOnlyTheNewestCasesPastTheLimit()
    {
        // Allows only one stored case.
        await using var lam = await StartWithAreaInProd(settings: s => s["Database"]!["MaxNumberOfCases"] = 1);
        await lam.AnswerCases();

        Assert.Equal(2, await lam.Run<IClearCasesHandler, int>(h => h.Handle(CancellationToken.None)));

        // Of the three cases, only the newest, 103, is kept.
        Assert.Equal("2026-000103", Assert.Single(lam.Query("SELECT CaseNumber FROM \"Case\""))[0]);
    }

    [Fact]
    public async Task SendEmailReport_MailsTheCasesWithIssuesImportedSinceTheLastReport()
    {
        // Run as its cron (default 03:30 UTC) starts it: just after an occurrence.
        await using var lam = await StartWithAreaInProd(utcNow: new DateTime(2026, 12, 14, 3, 30, 0, 500, DateTimeKind.Utc));
        await lam.AnswerCases();
        lam.Query("UPDATE \"Case\" SET ImportedAt = @imported", ("@imported", new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc)));

        await lam.Run<ISendEmailReportHandler>(h => h.Handle(CancellationToken.None));

        // Area sync and approval sent no notification, so the report is the only one.
        var report = Assert.Single(lam.Lk.Notifications);
        Assert.Equal("Rapport från Ledningsägarmodulen", report["Header"]!.ToString());
        // Case 103 has an issue flagged for email and is listed; 102 has none and is left out.
        Assert.Contains("<b>2026-000103</b>", report["Body"]!.ToString());
        Assert.Contains("'old-area' not found", report["Body"]!.ToString());
        Assert.DoesNotContain("2026-000102", report["Body"]!.ToString());
    }

    [Fact]
    public async Task SystemClean_DeletesOldRejectedAndHistoryFiles()
    {
        await using var lam = await LamService.StartAsync();
        foreach (var file in new[] { "rejected/old.gpkg", "history/old.gpkg", "history/new.gpkg" })
        {
            var path = Path.Combine(lam.GisFolder, file);
            File.WriteAllText(path, "");
            // The test ages the files by last access time: 31 days back for the old ones, now for
            // the new one.
            File.SetLastAccessTime(path, file.Contains("old") ? DateTime.Now.AddDays(-31) : DateTime.Now);
        }

        // Both old files go, from rejected and from history, and the new one stays.
        Assert.Equal(2, await lam.Run<ISystemCleanFilesHandler, int>(h => h.Handle(CancellationToken.None)));

        Assert.Empty(lam.Files("rejected"));
        Assert.Equal(["new.gpkg"], lam.Files("history"));
    }
}
