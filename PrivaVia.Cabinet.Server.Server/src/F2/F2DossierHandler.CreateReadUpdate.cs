/*
 * Creates, reads and updates dossiers, handing persistence to the shared dossierHandler field.
 * Create saves a copy of the input after an optional closed-case check, can suspend node access
 * checks during the save, and then can assign a message id. Every read goes through Read, which
 * loads by node id and then calls FixDossierValues; ProtectedRead throws when nothing comes back,
 * while ProtectedReadNullable returns null, and both record that the dossier was seen. The public
 * update overloads all funnel into UpdateInternal, which checks case status, title and CPR/CVR,
 * merges receiver lists and then saves.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Database.Generic;
using log4net;
using CuttingEdge.Conditions;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.F2.Services;

namespace PrivaVia.Cabinet.Server.Server.F2
{
	public partial class F2DossierHandler : EsdhDossierBaseHandler
	{
		/// <summary>
		/// Create a dossier. <paramref name="newDossier"/> is cloned and the clone saved in database.
		/// </summary>
		/// <param name="newDossier">
		/// </param>
		/// <param name="skipValidation">
		/// </param>
		/// <param name="withoutNodeAccessControl"> <c>true</c> To skip node access control.
		/// </param>
		/// <param name="doCreateMessageIds">
		/// </param>
		/// <returns>The created clone of <paramref name="newDossier"/> having the valid node id assigned.
		/// </returns>
		F2Dossier Create(F2Dossier newDossier, bool skipValidation = false, bool withoutNodeAccessControl = false, bool doCreateMessageIds = true)
		{
			// Only this copy is passed to dossierHandler.Create and returned, so the node id
			// assigned on save lands on the copy and not on newDossier.
			F2Dossier res =
				new F2Dossier(newDossier);
			if (!skipValidation)
			{
				string caseCustomId;
				// The closed-case check looks at the caller's object; caseCustomId is used only in
				// the error message.
				if (BlockOperationBecauseCaseIsClosed(newDossier, out caseCustomId))
					throw new ValidationException(DossierErrorReason.CaseClosed,
						_("The dossier '{0}' cannot be added to the case {1}, because the case is closed.", newDossier.Title, caseCustomId));
			}
		
			if (withoutNodeAccessControl)
			{
				// Same save as the else branch, but run inside ExecuteWithoutNodeAccessOnUpdates
				// so node access checks on updates are suspended for this call.
				ExecuteWithoutNodeAccessOnUpdates(() =>
				{
					dossierHandler.Create(res);
				});
			}
			else
				dossierHandler.Create(res);
		
			// Runs after the save, so res already carries its node id when the message id is
			// created.
			if (doCreateMessageIds)
				F2DossierInternetMessageIdsService.CreateNewMessageId(res);
			return res;
		}

		/// <summary>
		/// Read F2Dossier and write log that the F2Dossier has been seen.
		/// </summary>
		/// <param name="dossierNodeId"></param>
		/// <param name="doWriteLog"></param>
		public F2Dossier ProtectedRead(long dossierNodeId, bool doWriteLog = true)
		{
			// A null result covers both a missing dossier and one the user cannot read, so the
			// thrown message deliberately does not tell the two apart.
			F2Dossier f2Dossier = Read(dossierNodeId, false);
		
			if (f2Dossier == null)
				throw new AccessDeniedException(_("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}",
				                                  CurrentUserInfo.StaffId, dossierNodeId),
				                                _("Either the dossier does not exist or you do not have access to it"), false);
			// Logging happens only after a successful read, so a denied read is never recorded as
			// seen.
			if (doWriteLog)
				LogDB.WriteDossierSeen(f2Dossier.NodeId, CurrentUserInfo);
		
			return f2Dossier;
		}
		
		public bool DossierExistsForUser(long dossierNodeId)
		{
			// The node id goes in as a named parameter rather than being concatenated into the
			// filter text; any count of one or more means the dossier exists.
			var argDictionary = new Dictionary<string, object>();
			argDictionary["@dossierNodeId"] = dossierNodeId;
			return dossierHandler
				.ExistsWhere("F2Dossier.NodeId=@dossierNodeId", argDictionary) >= 1;
		}
		/// <summary>
		/// Read F2Dossier but write log only if dossier has been read
		/// </summary> 
		/// <param name="dossierNodeId"></param>
		public F2Dossier ProtectedReadNullable(long dossierNodeId)
		{
			// Same read as ProtectedRead, but a null result returns null instead of throwing and
			// skips the seen log.
			F2Dossier f2Dossier = Read(dossierNodeId, false);
		
			if (f2Dossier == null)
				return null;
			LogDB.WriteDossierSeen(f2Dossier.NodeId, CurrentUserInfo);
		
			return f2Dossier;
		}

		/// <summary>
		/// Read dossier in folder structure.
		/// </summary>
		/// <param name="dossierNodeId"></param>
		public F2Dossier Read(long dossierNodeId, bool useLock = false)
		{
			// A dossier holding only NodeId serves as the lookup key; the loaded object replaces
			// it before FixDossierValues runs.
			F2Dossier dossier = new F2Dossier();
			dossier.NodeId = dossierNodeId;
			dossier = dossierHandler.Read(dossier, useLock, true);
		
			FixDossierValues(dossier);
			return dossier;
		}
		
		
		public void UpdateInternal(F2Dossier dossier,
		                           List<EsdhParty> receivers = null,
		                           List<EsdhParty> ccReceivers = null,
		                           List<EsdhParty> bccReceivers = null,
		                           List<KeyWord> keywords = null,
		                           bool checkCaseStatus = true,
		                           bool failOnDefaultTitle = false,
		                           List<EsdhParty> supplementaryCaseWorkersAndUnits = null)
		{
			// The closed-case check applies only to the active version of a dossier that sits on a
			// case. The parent is read without node access checks, and the edit is blocked only
			// when case status semantics are Full.
			if (dossier.ActiveVersion && dossier.IsOnCase && checkCaseStatus)
			{
				F2Case parentCase = new CaseHandler().ReadWithoutNodeAccessChecks(dossier.parentId, false);
				if (parentCase != null && parentCase.Status == CaseBase.CaseStatus.Closed && 
					CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full)
				{
					throw new ValidationException(DossierErrorReason.CaseClosed,
						_("The dossier cannot be edited because it belongs to a closed case."));
				}
			}
		
			// A title made only of whitespace is rejected as empty. The length check uses the
			// untrimmed title, so 256 characters is the maximum including spaces, and 257 fails.
			if (dossier.Title == null || string.IsNullOrEmpty(dossier.Title.Trim()))
				throw new ValidationException(DossierErrorReason.BadTitle,
											  _("The dossier must have a title."));
		
			if (dossier.Title.Length > 256)
				throw new ValidationException(DossierErrorReason.BadTitle,
					_("The dossier title is too long."));

			if (failOnDefaultTitle && IsDefaultDossierTitle(dossier.Title))
				throw new ValidationException(DossierErrorReason.BadTitle,
					_("Cannot save dossier with default title: '{0}'", dossier.Title));
		
			if (!CPRCVRUtility.IsValidCprNumber(dossier.CprNumber))
				throw new ValidationException(DossierErrorReason.BadCPR,
											  _("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));
			// The hyphen is stripped only after validation, so the stored number never contains
			// it.
			dossier.CprNumber = CPRUtility.StripCPRHyphen(dossier.CprNumber);
		
			// If any of the three lists is supplied, each omitted one is filled from the stored
			// lists so SetAllReceivers gets the full set. For example, if only ccReceivers is
			// given, parties becomes stored receivers, then the new cc list, then stored bcc. If
			// none is given, receivers are left untouched.
			List<EsdhParty> parties = new List<EsdhParty>();
		
			if (receivers != null)
			{
				dossier.SetReceiverNames(receivers);
		
				parties.AddRange(receivers);
			}
			else if (ccReceivers != null || bccReceivers != null)
				parties.AddRange(EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo, true));
		
			if (ccReceivers != null)
			{
				dossier.SetCCReceiverNames(ccReceivers);
		
				parties.AddRange(ccReceivers);
			}
			else if (receivers != null || bccReceivers != null)
				parties.AddRange(EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo, true));
		
			if (bccReceivers != null)
			{
				dossier.SetBCCReceiverNames(bccReceivers);
		
				parties.AddRange(bccReceivers);
			}
			else if (receivers != null || ccReceivers != null)
				parties.AddRange(EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo, true));
		
			if (receivers != null || ccReceivers != null || bccReceivers != null)
				dossier.SetAllReceivers(parties);
		
			// A null list leaves the corresponding display title unchanged.
			if (keywords != null)
				dossier.SetKeywordsDisplayTitle(keywords);
			if (supplementaryCaseWorkersAndUnits != null)
				dossier.SetSupplementaryCaseWorkersDisplayTitle(supplementaryCaseWorkersAndUnits);
		
			dossierHandler.Update(dossier);
		}
		
		public void AddKeywords(F2Dossier dossier, DateTime? lastUpdated, List<KeyWord> keywords)
		{
			KeyWordHandler keywordHandler = new KeyWordHandler();
			// New keywords are appended to the stored ones as given; the display title and the
			// stored keyword list are both set from the combined list before the dossier is saved.
			List<KeyWord> current = keywordHandler.Read(dossier.NodeId);
		
			current.AddRange(keywords);
			dossier.SetKeywordsDisplayTitle(current);
			keywordHandler.SetKeyWordList(dossier.NodeId, current);
			// LastUpdated is overwritten only when a value is supplied.
			if (lastUpdated.HasValue)
				dossier.LastUpdated = lastUpdated.Value;
			dossierHandler.Update(dossier);
		}

		protected void UpdateDossierWithoutUpdatingAccessControlWithDevineRights(F2Dossier dossier,
		                                             List<EsdhParty> receivers,
		                                             List<EsdhParty> ccReceivers, List<EsdhParty> bccReceivers)
		{
			// devineRights is restored in finally, so it reverts even if UpdateInternal throws a
			// validation error. doUpdateDossierAccessControlInAfterUpdate is set to true and is
			// not restored here.
			bool originalDevineRights = devineRights;
		
			try
			{
				devineRights = true;
				doUpdateDossierAccessControlInAfterUpdate = true;
		
				UpdateInternal(dossier, receivers, ccReceivers, bccReceivers);
			}
			finally
			{
				devineRights = originalDevineRights;
			}
		}
		
		public void UpdateDossierWithoutUpdatingAccessControl(F2Dossier dossier,
		                                             List<EsdhParty> receivers,
		                                             List<EsdhParty> ccReceivers, List<EsdhParty> bccReceivers)
		{
			// Sets the after-update flag, then runs the normal update with case status checking
			// left on.
			doUpdateDossierAccessControlInAfterUpdate = true;

			UpdateInternal(dossier, receivers, ccReceivers, bccReceivers);
		}

		public void Update(F2Dossier dossier,
			List<EsdhParty> receivers = null,
			List<EsdhParty> ccReceivers = null, List<EsdhParty> bccReceivers = null, bool failOnDefaultTitle = false,
			List<EsdhParty> supplementaryCaseWorkersAndUnits = null)
		{
			// Keywords are not passed and checkCaseStatus keeps its default of true.
			UpdateInternal(dossier, receivers, ccReceivers, bccReceivers, failOnDefaultTitle: failOnDefaultTitle, 
				supplementaryCaseWorkersAndUnits: supplementaryCaseWorkersAndUnits);
		}

		private void ResetParty(ref EsdhParty party)
		{
			// A party with neither Id nor DocId becomes null; because it is passed by ref, the
			// caller's variable is cleared.
			if (party != null && party.Id == null && party.DocId == null)
				party = null;
		}

		public bool IsDefaultDossierTitle(string title)
		{
			// Both defaults are compared in their translated form from _, so the match follows the
			// current translation.
			return title == _("Mail Without Title") || title == _("Dossier Without Title");
		}

		/// <summary>
		/// Called by EventSink.
		/// </summary>
		/// <returns></returns>
		public SaveDossierResult Update(UpdateDossierArgs args)
		{
			// Both guards throw before any work is done; the node id passed on is taken from
			// args.Dossier itself.
			Condition.Requires(args, "args").IsNotNull();
			Condition.Requires(args.Dossier, "Dossier").IsNotNull();
			return Update(args.Dossier.NodeId, args.Dossier, args.Responsible, args.Sender, args.Receivers, 
				args.CcList, args.BccList, args.ReceiverRegistration, args.SupplUnits, args.SupplCaseWorkers, 
				args.InvolvedParties, args.Keywords, args.SecurityGroupAction, args.NewDossierSecurityGroups, 
				args.ExtensionData, args.DossierDocumentLanguage, args.AssertDossierIsNotLocked, args.PartiesWithoutAccessArgs, 
				args.AboutToSend, args.AllowUserNotInGroups, args.FailOnDefaultTitle, args.CreateCaseCopyId, args.SkipInboxForCaseWorkers,
				skipCaseHelp: args.SkipCaseHelp);
		}
	}
}
