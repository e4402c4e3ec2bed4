/*
 * Answers cable owner cases in batches. It loads saved processing cases, or fetches new cases from
 * LK when none are saved, and handles each case inside its own transaction. For each case it reads
 * the case geometries and takes every recipient. It then buffers the geometries and tests them
 * against each recipient's areas, releasing matched recipients or those with issues and sending a
 * no-match reply to the rest. A finished case is turned into a Lemmy case and its processing case
 * removed. On failure the case is either recorded and converted the same way, or recorded and
 * saved so a later run handles it again, with recipient flags carrying progress between runs.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Application.Utils.Exceptions;
using AlvoLor.Domain.Entities;
using AlvoLor.Domain.Exceptions;
using AlvoLor.Domain.Models.Case;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoLor.Application.Handlers
{
    public class AnswerCasesHandler : IAnswerCasesHandler
    {
        public AnswerCasesHandler(
            ILogger<AnswerCasesHandler> logger,
            IOptions<CaseHandlingSettings> caseHandlingSettings,
            IAnswerCasesService answerCasesService
        )
        {
            this.logger = logger;
            this.caseHandlingSettings = caseHandlingSettings;
            this.answerCasesService = answerCasesService;
        }

        public async Task Handle(CancellationToken ct)
        {
            // Saved cases left over from a failed run are returned here, and while any exist no
            // new cases are fetched, so retries are finished first.
            var processingCases = await this.GetCasesAsProcessingCases(ct);

            foreach (var processingCase in processingCases)
            {
                logger.LogDebug($"Processing case {processingCase.CaseNumber}");
                // Each case gets its own transaction, so one failing case does not roll back the
                // cases handled before it.
                var transactionId = await this.answerCasesService.BeginLemmyTransaction(ct);

                // Saved before any work starts, so the case is part of the transaction that the
                // finally block commits.
                await this.answerCasesService.SaveProcessingCase(processingCase, ct);
                try
                {
                    try
                    {
                        var lkCase = processingCase.CableOwnerCase;
                        // Geometries are read before any recipient is taken, so a case without
                        // geometry is closed without taking anyone.
                        var geometries = this.GetGeometriesFromCase(processingCase, ct);
                        await this.TakeAndMarkProcessingCaseAsTaken(processingCase, ct);

                        // Recipients already checked in an earlier run are skipped, so only the
                        // unfinished ones are checked again.
                        foreach (var recipient in processingCase.Recipients)
                        {
                            if (recipient.IsChecked) continue;
                            await this.CheckRecipientForMatchingGeometries(lkCase, processingCase, recipient, geometries, ct);
                        }

                        // Only recipients that are taken and not yet answered are settled here,
                        // whether released or sent a reply.
                        foreach (var recipient in processingCase.Recipients)
                        {
                            if (recipient.IsTaken == false || recipient.IsAnswered) continue;
                            await this.HandleCheckedProcessingCaseRecipients(processingCase, recipient, ct);
                        }

                        // Reached only when every recipient has been checked and settled without
                        // an exception.
                        await this.ConvertToLemmyCaseAndRemoveProcessingCase(processingCase, ct);
                        logger.LogInformation($"Successfully handled case {processingCase.CaseNumber}");
                    }
                    catch (Exception caseException)
                    {
                        (bool persist, string deleteReason) = caseException switch
                        {
                            GeometryMissingException geometryException => (false, geometryException.Message),
                            AreaFileMissingException areaFileException => (false, areaFileException.Message),
                            InvalidCoordinateSystemException srsException => (false, srsException.Message),
                            UnknownCoordinateSystemException srsException => (false, srsException.Message),
                            CoordinateSystemException srsException => (false, srsException.Message),
                            ResponseBodyException or JsonException or LkStatusCodeException => (false, "An error occured in the communication to the API because the transferred/recieved data had errors. This case must be handled manually"),
                            _ => (true, caseException.Message) // Default case
                        };
                        // Switch arms are tried in order and the first match wins. Any exception
                        // not listed, such as InvalidOperationException from First when a
                        // recipient is missing in the LK case, falls to the default arm. That arm
                        // keeps the case for a retry.
                        logger.LogError(caseException, caseException.Message);

                        if (persist == false)
                        {
                            // For communication errors the raw message and stack trace are kept as
                            // an extra issue, since the delete reason is a generic text.
                            if (caseException is ResponseBodyException or JsonException or LkStatusCodeException)
                            {
                                processingCase.AddIssue(caseException.Message, caseException.StackTrace ?? string.Empty, false);
                            }

                            processingCase.AddIssue(deleteReason, string.Empty, true);
                            await this.ConvertToLemmyCaseAndRemoveProcessingCase(processingCase, ct);
                        }
                        else
                        {
                            // The case is saved with its current recipient flags, so the next run
                            // resumes it through GetProcessingCases and skips recipients already
                            // checked or answered.
                            processingCase.AddIssue(deleteReason, caseException.StackTrace ?? string.Empty, false);
                            await this.answerCasesService.SaveProcessingCase(processingCase, ct);
                        }
                    }
                }
                finally
                {
                    // Runs whether the case succeeded or failed, so issues, flags and removals
                    // written in the catch block are committed too.
                    await this.answerCasesService.SaveAndCommitTransaction(transactionId, ct);
                }
            }
        }

        private async Task ConvertToLemmyCaseAndRemoveProcessingCase(ProcessingCase processingCase, CancellationToken ct)
        {
            await this.answerCasesService.ConvertToAndSaveLemmyCase(processingCase, ct);
            this.answerCasesService.RemoveProcessingCase(processingCase);
        }

        private async Task HandleCheckedProcessingCaseRecipients(
            ProcessingCase processingCase,
            ProcessingCaseRecipient processingCaseRecipient,
            CancellationToken ct
        )
        {
            // Matched recipients and those with issues are released rather than answered, so the
            // case is left for them to handle.
            if (processingCaseRecipient.IsMatched || processingCaseRecipient.HasIssues)
            {
                await this.answerCasesService.UntakeCaseForRecipient(processingCase.CaseNumber, processingCaseRecipient.RecipientId, ct);
                processingCaseRecipient.MarkAsUntaken();
                return;
            }

            // Only recipients with no match and no issues reach here, and each gets the no-match
            // reply exactly once, because it is marked answered straight after.
            if (processingCaseRecipient.IsAnswered == false)
            {
                await this.answerCasesService.ReplyForCaseRecipientWhenNoMatchesFound(processingCase, processingCaseRecipient, ct);
                processingCaseRecipient.MarkAsAnswered();
            }
        }

        private async Task CheckRecipientForMatchingGeometries(
            CableOwnerCase lkCase,
            ProcessingCase processingCase,
            ProcessingCaseRecipient recipient,
            List<Geometry> geometries,
            CancellationToken ct
        )
        {
            // The LK recipient id is a string, so the numeric id is converted before comparing. If
            // no recipient matches, First throws and the case is kept for a retry.
            var lkRecipient = lkCase.Recipients.First(lkr => lkr.Recipient.Id == recipient.RecipientId.ToString());
            var areaNames = this.answerCasesService.GetMatchedAreaNamesFromRecipient(lkRecipient);

            var bufferSize = this.caseHandlingSettings.Value.CaseAnalyseBufferInMeters;
            // Each geometry is widened by the configured distance using square end caps. For
            // example, with a setting of 10, a case line lying 7 units outside an area intersects
            // after buffering, so that recipient counts as matched.
            var bufferedGeometries = geometries.Select(
                g => g.Buffer(
                        bufferSize,
                        EndCapStyle.Square
                    )
                ).ToList();

            foreach (var areaName in areaNames)
            {
                var area = await this.answerCasesService.GetArea(areaName, ct);
                // A missing area stops the check for this recipient without marking it checked.
                // The HasIssues flag then makes the settling loop release the recipient instead of
                // replying.
                if (area is null)
                {
                    var issue = $"Area of interest '{areaName}' not found in database. Can't fetch file for area." +
                      $" {lkRecipient.Recipient.Name} must handle this case by manual review.";

                    recipient.MarkAsHasIssues();
                    processingCase.AddIssue(issue, "", true);
                    logger.LogWarning(issue);
                    return;
                }

                // Every area is tested even after a match, so the recipient may be marked as
                // matched for several area names.
                bool isMatch = this.answerCasesService.CheckForIntersection(area, bufferedGeometries);
                if (isMatch)
                {
                    recipient.MarkAsMatched(areaName);
                }
            }

            // Marked checked only once every area is checked, so a retry after a failure checks
            // them all again. With no area names there is no match, so it gets a no-match reply.
            recipient.MarkAsChecked();
        }

        private List<Geometry> GetGeometriesFromCase(
            ProcessingCase processingCase, CancellationToken ct
        )
        {
            string geoJson = this.answerCasesService
                .GetFeatureCollectionGeoJson(processingCase.CableOwnerCase);

            // A null or empty feature collection is thrown as GeometryMissingException. The
            // handler treats this as not persisted, so the case is closed with an issue instead of
            // being retried.
            if (String.IsNullOrEmpty(geoJson))
            {
                var message = $"Could not parse geometries from CableOwnerCase with case number {processingCase.CaseNumber}."
                    + " This case will be persisted to database and not handled again.";

                throw new GeometryMissingException(message);
            }

            return this.answerCasesService.ConvertToGeometries(geoJson);
        }

        private async Task TakeAndMarkProcessingCaseAsTaken(
            ProcessingCase processingCase,
            CancellationToken ct
        )
        {
            // Recipients taken in an earlier run keep their flag and are not taken again on a
            // retry.
            foreach (var recipient in processingCase.Recipients)
            {
                if (recipient.IsTaken == false)
                {
                    await this.answerCasesService.TakeCaseForRecipient(processingCase.CaseNumber, recipient.RecipientId, ct);
                    recipient.MarkAsTaken();
                }
            }
        }

        private async Task<List<ProcessingCase>> GetCasesAsProcessingCases(CancellationToken ct)
        {
            var processingCases = await this.answerCasesService.GetProcessingCases(ct);

            // New cases are fetched only when no saved processing cases remain.
            if (processingCases.Count == 0)
            {
                var cases = await answerCasesService.GetCasesFromLK(ct);
            
                // Cases without a cable, emergency or project inquiry are never turned into
                // processing cases.
                foreach (var lkCase in cases.Where(
                    c => c.CableInquiry is not null || c.EmergencyInquiry is not null || c.ProjectInquiry is not null
                ))
                {
                    var processingCase = new ProcessingCase(lkCase);
                    processingCases.Add(processingCase);
                }
            }

            this.logger.LogDebug($"Found {processingCases.Count} cases to handle.");
            return processingCases;
        }

        private readonly ILogger<AnswerCasesHandler> logger;
        private readonly IOptions<CaseHandlingSettings> caseHandlingSettings;
        private readonly IAnswerCasesService answerCasesService;
    }
}
