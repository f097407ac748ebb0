/*
 * Handles artifact upload requests on the server. Upload, state-change and download requests each
 * start a one-item mass-operation status entry. Each then builds a bus message carrying the acting
 * user's identity and a peppered session hash, publishes it on the sync bus, and returns the
 * mass-operation id so the caller can track progress. Artifacts, their upload-info records and
 * their stored files are kept through three handlers. Each upload-info record carries an action
 * and a version number, and whether an artifact counts as active is derived from the action of its
 * latest record. Read methods combine these records into overview and history DTOs, and
 * ValidateUploadLicense counts active artifacts against a maximum.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Artifacts;
using PrivaVia.Product.F2.Common.Artifacts.Interfaces;
using PrivaVia.Product.F2.Common.CurrentUser;
using Rebus.Bus;
using PrivaVia.F2.Artifacts;
using PrivaVia.F2.Artifacts.RebusMessages;
using System;
using System.IO;
using PrivaVia.FileHandling;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Log;

namespace PrivaVia.Cabinet.Server.Server.Artifacts;
public class ArtifactsService : IArtifactsService
{
	/// <summary>
	/// Localization delegate; privilege descriptions and artifact type names pass through it before
	/// they are logged or shown.
	/// </summary>
	private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
	private static readonly ILog Logger = LogManager.GetLogger(typeof(ArtifactsService));

	/// <summary>
	/// CurrentUserService and Bus are settable properties that every user-reading or publishing
	/// method dereferences, so they must be assigned before those methods are called.
	/// </summary>
	public ICurrentUserService CurrentUserService { get; set; }
	public IBus Bus { get; set; }

	private ArtifactHandler ArtifactHandler { get; set; }
	private ArtifactUploadInfoHandler ArtifactUploadInfoHandler { get; set; }
	private ArtifactFileHandler ArtifactFileHandler { get; set; }

	private LicenseService? _licenseService = null;
	private LicenseService LicenseService
	{
		get
		{
			// Created on first access and then reused for the lifetime of this service instance.
			_licenseService ??= new LicenseService();
			return _licenseService;
		}
	}

	private Dictionary<string, string>? _ArtifactTypeToName = null;
	private Dictionary<string, string> ArtifactTypeToName
	{
		get
		{
			// Built once per instance from app settings. Entries are grouped by id and the first
			// name is kept, so duplicate ids don't make ToDictionary throw; for example
			// [{a,"X"},{a,"Y"}] maps "a" to "X". A null mapping setting gives an empty dictionary.
			_ArtifactTypeToName ??= ArtifactsAppSettings.UploadArtifactTypeMapping?.Value
					.GroupBy(v => v.id).ToDictionary(v => v.Key, v => v.First().name)
					?? new Dictionary<string, string>();
			return _ArtifactTypeToName;
		}
	}

	public ICurrentUserInformation CurrentUserInfo => CurrentUserService.Context;
	protected EsdhUserInfo EsdhUserInfo => CurrentUserInfo.CurrentUserInfo;

	public ArtifactsService()
	{
		ArtifactHandler = new ArtifactHandler();
		ArtifactUploadInfoHandler = new ArtifactUploadInfoHandler();
		ArtifactFileHandler = new ArtifactFileHandler();
	}

	/// <summary>
	/// Returns null when ValidateAccess fails. Otherwise the upload itself is done by whatever
	/// consumes UploadArtifactMessage, and only the tracking id comes back here.
	/// </summary>
	public UploadArtifactResult UploadArtifact(UploadArtifactArgs args)
	{
		if (!ValidateAccess()) return null;

		var uploadResult = new UploadArtifactResult();
		var massOperationStatusHandler = new MassOperationsStatus.MassOperationsStatusHandler();
		const string name = "Action: uploading file";
		// The mass operation must exist before the message is built, because its id travels in the
		// message and is also returned to the caller.
		uploadResult.MassOperationId = massOperationStatusHandler.StartMassOperation(
			name,
			name,
			1,
			false,
			1,
			1,
			this.EsdhUserInfo
		);

		var syncBus = Bus.Advanced.SyncBus;

		// The session id is hashed with the configured pepper, so the message carries a hash
		// rather than the raw session id.
		var msg = new UploadArtifactMessage()
		{
			SessionGuidHash = CurrentUserInfo.CurrentUserInfo.GetSessionIdHash(F2GeneralServerAppSettings.CryptographicPepper),
			ArtifactTypeId = args.ArtifactTypeId,
			ArtifactName = args.ArtifactName,
			FileGuid = args.FileGuid,
			Comment = args.Comment,
			Action = ArtifactAction.Upload,
			MassOperationId = uploadResult.MassOperationId,

			ActingUserDocId = CurrentUserInfo.CurrentUserId,
			ActingUserOrganizationId = CurrentUserInfo.CurrentOrganizationId,
			LogOnStaffId = CurrentUserInfo.CurrentUserInfo.LogOnUserStaffId,
			LogOnUsername = CurrentUserInfo.CurrentUserInfo.LogOnUsername,
			ActingUserLanguage = this.EsdhUserInfo.Language,
		};
		syncBus.Publish(msg);

		return uploadResult;
	}

	/// <summary>
	/// Checks the license flag first, then the user's upload privilege; each failure is logged as
	/// an error and returns false.
	/// </summary>
	private bool ValidateAccess()
	{
		var license = new LicenseService();
		if (!license.LicenseInformation.ArtifactIntegrationLicensed)
		{
			Logger.Error("File upload is not licensed.");
			return false;
		}

		var hasUserPrivilege = this.EsdhUserInfo.HasUserPrivilege(PrivilegeTypeType.CanAccessArtifactUpload);
		if (!hasUserPrivilege)
		{
			Logger.Error("User is missing privilege: '" + _(PrivilegeTypeType.CanAccessArtifactUpload.GetEnumDescription()) + "'");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Does nothing but log at debug level when the message has no upload-info id or no record with
	/// that id exists; otherwise it stores the report dossier id on that record.
	/// </summary>
	public void TryAddDossierIdToArtifactUploadInfo(CreateArtifactReportMessage message, long dossierNodeId)
	{
		if (!message.ArtifactUploadInfoId.HasValue)
		{
			Logger.Debug("Update failed. No corresponding ArtifactUploadInformation has been saved.");
			return;
		}

		var artifactUploadInfo = ArtifactUploadInfoHandler.Get(message.ArtifactUploadInfoId.Value);
		if (artifactUploadInfo == null)
		{
			Logger.Debug($"Update failed. Unable to find ArtifactUploadInformation with id: {message.ArtifactUploadInfoId}.");
			return;
		}

		artifactUploadInfo.UpdateReportDossierId(dossierNodeId);
		ArtifactUploadInfoHandler.Update(artifactUploadInfo);
	}

	/// <summary>
	/// Stores the file under its extension, gets or creates the artifact by file name and type, and
	/// creates a new upload-info record whose id is returned. Upload takes the highest existing
	/// version plus one (highest 3 gives 4). SetActiveVersion copies the version of the referenced
	/// record (for example 2). Other actions reuse the highest version unchanged.
	/// </summary>
	public long SavePartialArtifact(MemoryFile file, ArtifactSharedMessageInfo message, SendArtifactResults artifactInfo)
	{
		var artifact = ArtifactHandler.GetOrCreate(file.FileName, message.ArtifactTypeId);
		var artifactFile = ArtifactFileHandler.Create(Path.GetExtension(file.FileName), file.Content);

		int version;
		if (message.Action == ArtifactAction.SetActiveVersion)
		{
			// With SetActiveVersion the message is expected to be an ArtifactStateChangeMessage;
			// any other runtime type makes this cast throw InvalidCastException.
			var info = (ArtifactStateChangeMessage)message;
			var id = info.ArtifactUploadInfoId;
			version = ArtifactUploadInfoHandler.Get(id).Version;
		}
		else
		{
			version = ArtifactUploadInfoHandler.GetHighestVersionNumber(artifact.Id);
		}

		var increaseVersion = message.Action == ArtifactAction.Upload;
		if (increaseVersion) version++;

		var uploadInfo = new ArtifactUploadInfo(
			DateTime.Now,
			message.ActingUserDocId,
			message.Comment!,
			artifact.Id,
			artifactFile.Md5,
			message.Action,
			version
			);

		// The service-builder flags are recorded only when the results object is that subtype.
		if (artifactInfo is SendServiceBuilderArtifactResults serviceBuilderInfo)
		{
			uploadInfo.SetServiceBuilderInfo(
				serviceBuilderInfo.HasDts,
				serviceBuilderInfo.HasTaskManagementCabinet,
				serviceBuilderInfo.HasSelfService,
				serviceBuilderInfo.HasTaskFields);
		}

		var handler = new ArtifactUploadInfoHandler();
		return handler.Create(uploadInfo);
	}

	/// <summary>
	/// Returns null when access fails. For each artifact, the first matching entry in the
	/// GetSortedInfoForArtifacts list is passed to PopulateDTO, so which upload is shown depends on
	/// that list's order; artifacts whose DTO comes back null are left out.
	/// </summary>
	public GetArtifactsOverviewResult GetArtifactsOverview()
	{
		if (!ValidateAccess()) return null;

		var artifacts = ArtifactHandler.ReadAll();
		var latestArtifactUploads = ArtifactUploadInfoHandler.GetSortedInfoForArtifacts(artifacts.Select(a => a.Id).ToList());

		var dtoList = new List<ArtifactDTO>();
		foreach (var artifact in artifacts)
		{
			// A mapped type id is shown as its localized name; an unmapped one is shown as the raw
			// id.
			var type = ArtifactTypeToName.ContainsKey(artifact.Type) ? _(ArtifactTypeToName[artifact.Type]) : artifact.Type;
			var dto = artifact.PopulateDTO(latestArtifactUploads.FirstOrDefault(
				artifactUpload => artifact.Id == artifactUpload.Artifact_Id),
				type
				);
			if (dto != null) dtoList.Add(dto);
		}
		return new GetArtifactsOverviewResult
		{
			Artifacts = dtoList
		};
	}

	/// <summary>
	/// Lists every upload record of one artifact. With no latest record, ActiveVersion is 0 and
	/// ArtifactIsActive is false.
	/// </summary>
	public GetArtifactUploadHistoryResult GetArtifactUploadHistory(GetArtifactUploadHistoryArgs args)
	{
		if (!ValidateAccess()) return null;

		var artifactHandler = new ArtifactHandler();
		var artifactUploadInfoHandler = new ArtifactUploadInfoHandler();

		var artifactId = args.ArtifactId;

		var artifact = artifactHandler.GetArtifact(artifactId, true);
		var artifactUploadInfos = artifactUploadInfoHandler.GetSortedInfoForArtifacts(new() { artifact.Id });
		var artifactUploadDTOs = artifactUploadInfos.Select(artifactInfo => artifactInfo.PopulateDTO()).ToList();

		var latestArtifactUploadInfo = artifactUploadInfoHandler.GetLatest(artifactId);

		return new GetArtifactUploadHistoryResult()
		{
			ArtifactUploads = artifactUploadDTOs,
			ActiveVersion = latestArtifactUploadInfo?.Version ?? 0,
			ArtifactIsActive = (latestArtifactUploadInfo != null) ? IsActiveAction(latestArtifactUploadInfo.Action) : false
		};
	}

	/// <summary>
	/// Gives the mass-operation name for a state change. An unlisted action throws in DevelMode and
	/// otherwise yields an empty name.
	/// </summary>
	private string FileActionToString(PrivaVia.Product.F2.Common.Artifacts.ArtifactAction action)
	{
		return action switch
		{
			ArtifactAction.Activation => "File action: Activation",
			ArtifactAction.Upload => "File action: Upload",
			ArtifactAction.Deactivation => "File action: Deactivation",
			ArtifactAction.SetActiveVersion => "File action: Set Active Version",
			_ => ArtifactsAppSettings.DevelMode ? throw new NotImplementedException("missing enum types for 'ArtifactAction' in function FileActionToString") : "",
		};
	}

	/// <summary>
	/// The meaning of args.Id depends on the action: for SetActiveVersion it is an upload-info id
	/// whose artifact is then loaded; for other actions it is an artifact id, paired with that
	/// artifact's latest upload info. The file sent is the one matching that record's MD5.
	/// </summary>
	public ChangeArtifactStateResult ChangeArtifactState(ChangeArtifactStateArgs args)
	{
		if (!ValidateAccess()) return null;

		Artifact artifact;
		ArtifactUploadInfo artifactUploadInfo;
		if (args.Action == ArtifactAction.SetActiveVersion)
		{
			artifactUploadInfo = ArtifactUploadInfoHandler.Get(args.Id);
			artifact = ArtifactHandler.GetArtifact(artifactUploadInfo.Artifact_Id, true);
		}
		else
		{
			artifact = ArtifactHandler.GetArtifact(args.Id, true);
			artifactUploadInfo = ArtifactUploadInfoHandler.GetLatest(args.Id);
		}
		var artifactFile = ArtifactFileHandler.GetFromMd5(artifactUploadInfo.Md5);

		var changeResult = new ChangeArtifactStateResult();
		var massOperationStatusHandler = new MassOperationsStatus.MassOperationsStatusHandler();
		var name = FileActionToString(args.Action);
		changeResult.MassOperationId = massOperationStatusHandler.StartMassOperation(
			name,
			name,
			1,
			false,
			1,
			1,
			this.EsdhUserInfo
		);

		var syncBus = Bus.Advanced.SyncBus;

		var msg = new ArtifactStateChangeMessage()
		{
			SessionGuidHash = CurrentUserInfo.CurrentUserInfo.GetSessionIdHash(F2GeneralServerAppSettings.CryptographicPepper),
			ArtifactId = artifact.Id,
			ArtifactTypeId = artifact.Type,
			ArtifactName = artifact.ArtifactName,
			FileId = artifactFile.Id,
			Comment = args.Comment,
			Action = args.Action,
			ArtifactUploadInfoId = artifactUploadInfo.Id,
			MassOperationId = changeResult.MassOperationId,

			ActingUserDocId = CurrentUserInfo.CurrentUserId,
			ActingUserOrganizationId = CurrentUserInfo.CurrentOrganizationId,
			LogOnStaffId = CurrentUserInfo.CurrentUserInfo.LogOnUserStaffId,
			LogOnUsername = CurrentUserInfo.CurrentUserInfo.LogOnUsername,
			ActingUserLanguage = this.EsdhUserInfo.Language,
		};
		syncBus.Publish(msg);

		return changeResult;
	}

	public DownloadArtifactResult DownloadArtifact(DownloadArtifactArgs args)
	{
		// Only the upload privilege is checked here; the license flag read by ValidateAccess is
		// not consulted.
		if (!this.EsdhUserInfo.HasUserPrivilege(PrivilegeTypeType.CanAccessArtifactUpload)) return null;

		ArtifactUploadInfo artifactUploadInfo;
		// FromArtifactId chooses which nullable id is read. The latest record of the artifact is
		// used, or a specific record; the chosen id must be set, because .Value on a null id
		// throws.
		if (args.FromArtifactId)
			artifactUploadInfo = ArtifactUploadInfoHandler.GetLatest(args.ArtifactId!.Value);
		else
			artifactUploadInfo = ArtifactUploadInfoHandler.Get(args.ArtifactUploadInfoId!.Value);

		var artifactFile = ArtifactFileHandler.GetFromMd5(artifactUploadInfo.Md5);

		var downloadResult = new DownloadArtifactResult();
		var massOperationStatusHandler = new MassOperationsStatus.MassOperationsStatusHandler();
		const string name = "Download file";
		downloadResult.MassOperationId = massOperationStatusHandler.StartMassOperation(
			name,
			name,
			1,
			false,
			1,
			1,
			this.EsdhUserInfo
		);

		var syncBus = Bus.Advanced.SyncBus;

		var msg = new DownloadArtifactMessage()
		{
			SessionGuidHash = CurrentUserInfo.CurrentUserInfo.GetSessionIdHash(F2GeneralServerAppSettings.CryptographicPepper),
			MassOperationId = downloadResult.MassOperationId,
			FileId = artifactFile.Id,
			ArtifactId = artifactUploadInfo.Artifact_Id,

			ActingUserDocId = CurrentUserInfo.CurrentUserId,
			ActingUserOrganizationId = CurrentUserInfo.CurrentOrganizationId,
			LogOnStaffId = CurrentUserInfo.CurrentUserInfo.LogOnUserStaffId,
			LogOnUsername = CurrentUserInfo.CurrentUserInfo.LogOnUsername,
			ActingUserLanguage = this.EsdhUserInfo.Language,
		};
		syncBus.Publish(msg);

		return downloadResult;
	}

	/// <summary>
	/// Runs no access check, and the message carries only user and tracking data without any
	/// artifact or file id.
	/// </summary>
	public DownloadTgGeneratorTemplateResult DownloadTgGeneratorTemplate()
	{
		var downloadResult = new DownloadTgGeneratorTemplateResult();
		var massOperationStatusHandler = new MassOperationsStatus.MassOperationsStatusHandler();
		const string name = "Download file";
		downloadResult.MassOperationId = massOperationStatusHandler.StartMassOperation(
			name,
			name,
			1,
			false,
			1,
			1,
			this.EsdhUserInfo
		);

		var syncBus = Bus.Advanced.SyncBus;

		var msg = new DownloadTgGeneratorTemplateMessage()
		{
			SessionGuidHash = CurrentUserInfo.CurrentUserInfo.GetSessionIdHash(F2GeneralServerAppSettings.CryptographicPepper),
			MassOperationId = downloadResult.MassOperationId,

			ActingUserDocId = CurrentUserInfo.CurrentUserId,
			ActingUserOrganizationId = CurrentUserInfo.CurrentOrganizationId,
			LogOnStaffId = CurrentUserInfo.CurrentUserInfo.LogOnUserStaffId,
			LogOnUsername = CurrentUserInfo.CurrentUserInfo.LogOnUsername,
			ActingUserLanguage = this.EsdhUserInfo.Language,
		};
		syncBus.Publish(msg);

		return downloadResult;
	}

	/// <summary>
	/// Upload, SetActiveVersion and Activation count as active and Deactivation as inactive; any
	/// other enum value throws NotImplementedException.
	/// </summary>
	private bool IsActiveAction(ArtifactAction action)
	{
		return action switch
		{
			ArtifactAction.Upload or
			ArtifactAction.SetActiveVersion or
			ArtifactAction.Activation => true,

			ArtifactAction.Deactivation => false,
			_ => throw new NotImplementedException(),
		};
	}

	/// <summary>
	/// An artifact with no upload record counts as inactive.
	/// </summary>
	private bool IsActiveArtifact(ArtifactUploadInfo artifactInfo)
	{
		if (artifactInfo == null) return false;
		return IsActiveAction(artifactInfo.Action);
	}

	/// <summary>
	/// Loads all artifacts and their upload records, then counts artifacts of the given type whose
	/// first-listed record has an active action.
	/// </summary>
	public int CountActiveArtifacts(string artifactType)
	{
		var artifacts = ArtifactHandler.ReadAll();
		var latestArtifactUploads = ArtifactUploadInfoHandler.GetSortedInfoForArtifacts(artifacts.Select(a => a.Id).ToList());

		var numActive = 0;
		foreach (var artifact in artifacts.Where(a => a.Type == artifactType))
		{
			if (IsActiveArtifact(latestArtifactUploads.FirstOrDefault(info => info.Artifact_Id == artifact.Id))) numActive++;
		}

		return numActive;
	}

	/// <summary>
	/// Re-uploading an artifact that is already active is always allowed. A new name, or an
	/// existing but inactive artifact, counts as adding one and is refused once the active count
	/// reaches max; with max 5 and 5 active, a sixth artifact gives false.
	/// </summary>
	public bool ValidateUploadLicense(string artifactName, string artifactType, int max)
	{
		var dbArtifact = ArtifactHandler.GetFromName(artifactName, artifactType);

		bool addingNewArtifact;
		if (dbArtifact != null)
		{
			var artifactUploadInfo = ArtifactUploadInfoHandler.GetLatest(dbArtifact.Id);
			addingNewArtifact = !IsActiveArtifact(artifactUploadInfo);
		}
		else
		{
			addingNewArtifact = true;
		}

		if (!addingNewArtifact) return true;
		if (CountActiveArtifacts(artifactType) >= max) return false;

		return true;
	}

	public ArtifactFile GetArtifactFile(long id)
	{
		return ArtifactFileHandler.Get(id);
	}

	public ArtifactUploadInfo GetLatestArtifactUploadInfo(long artifactId)
	{
		return ArtifactUploadInfoHandler.GetLatest(artifactId);
	}

	public Artifact GetArtifact(long id, bool useLock = true)
	{
		return ArtifactHandler.GetArtifact(id, true);
	}
}
