/*
 * Runs the steps for answering cable owner cases. It fetches new cases through the case client,
 * picks each case's GeoJSON by the purpose parsed from its type, and turns that GeoJSON into
 * geometries. It tests those geometries against area-of-interest package files, then replies to,
 * takes or untakes cases for recipients. It also keeps the list of processing cases and saves
 * finished ones as Lemmy cases, using a transaction id returned by BeginLemmyTransaction that is
 * passed back to SaveAndCommitTransaction. Most methods delegate to the injected repositories,
 * client or geo services, and every field is readonly, so the service keeps no changing state of
 * its own.
 */
using AlvoLor.Application.Configurations;
using AlvoLor.Domain.Entities;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.EllaClients;
using AlvoLor.Application.Interfaces.Persistence;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Application.Requests;
using AlvoLor.Application.Utils;
using AlvoLor.Application.Utils.Exceptions;
using AlvoLor.Domain.Models.Case;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace AlvoLor.Application.Services;

public class AnswerCasesService : IAnswerCasesService
{
	private readonly ICaseRepository _caseRepository;
	private readonly IAreaOfInterestRepository _aoiRepository;
	private readonly ICommandContext _dbCommandContext;
	private readonly ISolveRexCaseClient _caseClient;
	private readonly ILogger<AnswerCasesService> _logger;
	private readonly IOptions<DatabaseSettings> _dbSettings;
	private readonly IOptions<CaseHandlingSettings> _caseSettings;
	private readonly IGeoServices _geoServices;
	private readonly IGeoPackageHandler _geoPackageHandler;
	private readonly IProcessingCaseRepository _processingCaseRepository;

	public AnswerCasesService(
		ICaseRepository caseRepository,
		IAreaOfInterestRepository aoiRepository,
		ICommandContext dbCommandContext,
		ISolveRexCaseClient caseClient,
		ILogger<AnswerCasesService> logger,
		IOptions<DatabaseSettings> dbSettings,
		IOptions<CaseHandlingSettings> caseSettings,
		IGeoServices geoServices,
		IGeoPackageHandler geoPackageHandler,
		IProcessingCaseRepository processingCaseRepository)
	{
		_caseRepository = caseRepository;
		_aoiRepository = aoiRepository;
		_dbCommandContext = dbCommandContext;
		_caseClient = caseClient;
		_logger = logger;
		_dbSettings = dbSettings;
		_caseSettings = caseSettings;
		_geoServices = geoServices;
		_geoPackageHandler = geoPackageHandler;
		_processingCaseRepository = processingCaseRepository;
	}

	/// <summary>
	/// Selects the inquiry that matches the purpose parsed from Type and returns its GeoJSON. An
	/// unparsable type, a purpose with no branch, a null inquiry or a null Geometry all yield an
	/// empty string.
	/// </summary>
	public string GetFeatureCollectionGeoJson(CableOwnerCase c)
	{
		var purpose = EnumExtensions.ParsePurposeFromDescription(c.Type);
		return purpose switch
		{
			Domain.Enums.PurposeEnum.CableIndication => c.CableInquiry?.Geometry ?? string.Empty,
			Domain.Enums.PurposeEnum.Collaboration => c.CollaborationInquiry?.Geometry ?? string.Empty,
			Domain.Enums.PurposeEnum.Emergency => c.EmergencyInquiry?.Geometry ?? string.Empty,
			Domain.Enums.PurposeEnum.Planning => c.PlanningInquiry?.Geometry ?? string.Empty,
			Domain.Enums.PurposeEnum.Project => c.ProjectInquiry?.Geometry ?? string.Empty,
			_ => string.Empty,
		};
	}

	/// <summary>
	/// Only CableIndication, Emergency and Project have configured reply actions; Collaboration,
	/// Planning and unparsable types give an empty string.
	/// </summary>
	public string GetActionForCaseResponse(string caseType)
	{
		return EnumExtensions.ParsePurposeFromDescription(caseType) switch
		{
			Domain.Enums.PurposeEnum.CableIndication => _caseSettings.Value.ReplyActionCableIndication,
			Domain.Enums.PurposeEnum.Emergency => _caseSettings.Value.ReplyActionEmergency,
			Domain.Enums.PurposeEnum.Project => _caseSettings.Value.ReplyActionProject,
			_ => string.Empty,
		};
	}

	public string GetCommentForCaseResponse(string caseType)
	{
		var purpose = EnumExtensions.ParsePurposeFromDescription(caseType);

		// A non-blank default comment wins over every per-purpose comment. For example, a default
		// of "x" returns "x" even for Emergency, while a blank or whitespace default falls through
		// to the switch.
		if (!string.IsNullOrWhiteSpace(_caseSettings.Value.ReplyCommentDefault))
		{
			return _caseSettings.Value.ReplyCommentDefault;
		}

		return purpose switch
		{
			Domain.Enums.PurposeEnum.CableIndication => _caseSettings.Value.ReplyCommentCableIndication,
			Domain.Enums.PurposeEnum.Emergency => _caseSettings.Value.ReplyCommentEmergency,
			Domain.Enums.PurposeEnum.Project => _caseSettings.Value.ReplyCommentProject,
			_ => string.Empty,
		};
	}

	public async Task TakeCaseForRecipient(
		string caseNumber,
		Guid recipientId,
		CancellationToken ct)
	{
		// Uses the fixed area type "Affected"; UntakeCaseForRecipient passes the same literal.
		await _caseClient.TakeCase(caseNumber, "Affected", recipientId, ct);
	}

	public async Task UntakeCaseForRecipient(
		string caseNumber,
		Guid recipientId,
		CancellationToken ct)
	{
		await _caseClient.UntakeCase(caseNumber, "Affected", recipientId, ct);
	}

	public async Task<List<ProcessingCase>> GetProcessingCases(CancellationToken ct)
	{
		var cases = await _processingCaseRepository.GetAllAsync(ct);
		// Ordered by CreatedAt ascending, so the oldest processing case comes first.
		return cases.OrderBy(c => c.CreatedAt).ToList();
	}


	public async Task<List<CableOwnerCase>> GetCasesFromLK(CancellationToken ct)
	{
		List<CableOwnerCase> cases;

		// The newest stored case decides where fetching resumes; a null case or an empty
		// CaseNumber is treated as having no history.
		var latestCase = await _caseRepository.GetLatestCreatedLemmyCaseAsync(ct);
		if (latestCase == null || string.IsNullOrEmpty(latestCase.CaseNumber))
		{
			_logger.LogDebug("No previous case in database, will fetch from integration api");

			// TryParse uses the current culture, so the configured date must be in a form that
			// culture accepts. A failed parse is logged as critical and throws
			// MissingSettingException, so no cases are fetched.
			if (!DateTime.TryParse(_caseSettings.Value.CaseStartDate, out var caseStartDate))
			{
				_logger.LogCritical("Setting for start date in caseSettings.json is missing. Can't fetch cases.");
				throw new MissingSettingException("Setting for start date in caseSettings.json is missing. Can't fetch cases.");
			}

			cases = await _caseClient.GetCasesFromDate(caseStartDate, ct);
		}
		else
		{
			// Resumes after the stored case number and caps the batch at MaxNumberOfCases.
			cases = await _caseClient.GetCasesFromPreviousCaseId(latestCase.CaseNumber,
				_dbSettings.Value.MaxNumberOfCases, ct);
		}

		// Handle cases oldest first to prevent missing a case between runs if a limit is applied.
		return cases.OrderBy(c => c.Created).ToList();
	}

	public async Task ReplyToCase(
		string caseId,
		string areaType,
		Guid recipientId,
		CaseReplyRequest replyRequest,
		CancellationToken ct)
	{
		await _caseClient.ReplyToCase(caseId, areaType, recipientId, replyRequest, ct);
	}

	public List<Geometry> ConvertToGeometries(string featureCollectionGeoJson)
	{
		var convertedGeometries = new List<Geometry>();

		var features = _geoServices.GetFeatures(featureCollectionGeoJson);

		foreach (var feature in features)
		{
			// Check if geometry contains swapped coordinates
			_geoServices.SwapCoordinatesIfNeeded([feature.Geometry]);

			// The swap check on the feature's geometry runs before that same feature is converted,
			// and results keep feature order.
			convertedGeometries.Add(_geoServices.ConvertGeometry(feature));
		}

		return convertedGeometries;
	}

	public List<string> GetMatchedAreaNamesFromRecipient(CableOwnerCaseRecipient recipient)
	{
		// Example: " A, ,B" splits to "A", " ", "B", is trimmed to "A", "", "B" and is filtered to
		// ["A","B"]; an empty string yields an empty list.
		return recipient.AreaNames.Split(',')
			.Select(name => name.Trim())
			.Where(name => !string.IsNullOrWhiteSpace(name))
			.ToList();
	}

	public bool CheckForIntersection(AreaOfInterest areaOfInterest, List<Geometry> convertedGeometries)
	{
		var filePath = areaOfInterest.FilePath;
		var matches = _geoPackageHandler.GetIntersectingGeometries(filePath, convertedGeometries);
		// One intersecting geometry is enough to count as a match; zero matches returns false.
		return matches.Count > 0;
	}

	public async Task ReplyForCaseRecipientWhenNoMatchesFound(
		ProcessingCase processingCase,
		ProcessingCaseRecipient recipient,
		CancellationToken ct)
	{
		// The reply uses the case's own AreaType. Its comment and its single action are chosen by
		// the case type, so either can be an empty string for purposes without configured values.
		var areaType = processingCase.CableOwnerCase.AreaType;

		// Answer that no work will be carried out
		var replyRequest = new CaseReplyRequest
		{
			ValidDays = _caseSettings.Value.ValidDays,
			Comment = GetCommentForCaseResponse(processingCase.CableOwnerCase.Type),
			Action =
			[
				GetActionForCaseResponse(processingCase.CableOwnerCase.Type),
			],
		};

		await ReplyToCase(
			processingCase.CaseNumber,
			areaType,
			recipient.RecipientId,
			replyRequest,
			ct);
	}

	public async Task<AreaOfInterest?> GetArea(string areaName, CancellationToken ct)
	{
		return await _aoiRepository.GetAreaByNameAsync(areaName, ct);
	}

	public async Task ConvertToAndSaveLemmyCase(ProcessingCase processingCase, CancellationToken ct)
	{
		var lemmyCase = new LemmyCase(processingCase);
		await _caseRepository.SaveLemmyCaseAsync(lemmyCase, ct);
	}

	public async Task<Guid> BeginLemmyTransaction(CancellationToken ct)
	{
		// The returned id identifies the transaction and is what SaveAndCommitTransaction expects.
		return await _dbCommandContext.BeginLemmyTransaction(ct);
	}

	public async Task SaveAndCommitTransaction(Guid transactionId, CancellationToken ct)
	{
		await _dbCommandContext.SaveAndCommitTransaction(transactionId, ct);
	}

	public async Task SaveProcessingCase(ProcessingCase processingCase, CancellationToken ct)
	{
		// Looks up by case number first, so a case that is already stored is neither added again
		// nor updated.
		var existingCase = await _processingCaseRepository.GetByCaseNumberAsync(processingCase.CaseNumber, ct);

		if (existingCase == null)
		{
			await _processingCaseRepository.AddAsync(processingCase, ct);
		}
	}

	public void RemoveProcessingCase(ProcessingCase processingCase)
	{
		// Synchronous; this method only hands the case to the repository and saves nothing itself.
		_processingCaseRepository.RemoveProcessingCase(processingCase);
	}
}
