/*
 * Collects a dossier's parties, refreshes its last-updated stamp, expands distribution lists into
 * internal users, and saves a new dossier version; it also defines the argument types for dossier
 * updates and secure-mail wrapping. The loggers and localizer are static and shared by every
 * handler instance. GetAllReceivers hands back each party group separately and also merged. Copy
 * relies on CopyArgs being filled before the call: the copy is saved, the active node's extension
 * data, mail options and delivery options are copied onto it, and then the active dossier is saved
 * with a bumped version number.
 */
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using System.Security.Cryptography;
using DocumentFormat.OpenXml.Wordprocessing;
using PrivaVia.Cabinet.Server.Server.Extensions;
using Newtonsoft.Json.Linq;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Product.F2.Common.Calendar;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Utility;
using System.Linq;
using Antlr4.StringTemplate;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.Caching;
using System.Globalization;
using PrivaVia.Cabinet.Server.Server.CaseHelp;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.F2.NgDP.Sending;
using static PrivaVia.Product.F2.Common.Document;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using static PrivaVia.Product.F2.Common.ExtensionData;
using PrivaVia.Product.F2.Common.Requisitions;
using CuttingEdge.Conditions;
using Rebus.Bus;
using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.OutputManager;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  public partial class F2DossierHandler : EsdhDossierBaseHandler
  {
    private static readonly ILog logger = LogManager.GetLogger(typeof(F2DossierHandler));

    private static readonly IPerformanceLog performanceLogger = PerformanceLogManager.GetLogger();
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private static string _receiveSecureEmailAddress = null;

    /// <summary>
    /// Return a list of all parties of dossier.
    /// </summary>
    /// <param name="dossierNodeId">NodeId of the dossier.</param>
    /// <returns>
    /// list containing the receivers, cc receivers and bcc receivers of the dossier.
    /// </returns>
    public List<EsdhParty> GetAllReceivers(long dossierNodeId,
        out List<EsdhParty> receivers,
        out List<EsdhParty> ccReceivers,
        out List<EsdhParty> bccReceivers
        )
    {
      // The three lookups fill the out lists, and the merged list keeps their order: receivers,
      // then CC, then BCC. Duplicates are not removed, so a party on two lists appears twice.
      receivers = EsdhPartyHandler.GetReceivers(dossierNodeId, CurrentUserInfo);
      ccReceivers = EsdhPartyHandler.GetCCList(dossierNodeId, CurrentUserInfo);
      bccReceivers = EsdhPartyHandler.GetBccList(dossierNodeId, CurrentUserInfo);
      var parties = new List<EsdhParty>();
      parties.AddRange(receivers);
      parties.AddRange(ccReceivers);
      parties.AddRange(bccReceivers);
      return parties;
    }

    /// <summary>
    /// Returns null when the dossier cannot be read. Otherwise it returns the dossier's
    /// last-updated time, user id and user name.
    /// </summary>
    private PartiesWithoutAccessResult SetLastUpdated(long dossierNodeId, bool updateDossierLastUpdated)
    {
      var dossier = Read(dossierNodeId, true);
      if (dossier == null)
        return null;
      if (updateDossierLastUpdated)
      {
        // The dossier is read again after the update so the returned stamp comes from the stored
        // record rather than from the instance read before the update.
        dossierHandler.Update(dossier);
        dossier = Read(dossierNodeId, false);
      }

      return new PartiesWithoutAccessResult
      {
        DossierLastUpdated = dossier.LastUpdated,
        DossierLastUpdatedByUserId = dossier.LastUpdatedByUserId,
        DossierLastUpdatedByUserName = dossier.LastUpdatedByUserName
      };
    }

    /// <summary>
    /// Only Dossier is set by the constructor. Every other member stays null or false unless the
    /// caller assigns it.
    /// </summary>
    public class UpdateDossierArgs
    {
      public UpdateDossierArgs(F2Dossier dossier)
      {
        Dossier = dossier;
      }

      public F2Dossier Dossier { get; set; }

      public EsdhParty Responsible { get; set; }

      public EsdhParty Sender { get; set; }

      public List<EsdhParty> Receivers { get; set; }

      public List<EsdhParty> CcList { get; set; }

      public List<EsdhParty> BccList { get; set; }

      public EsdhParty ReceiverRegistration { get; set; }

      public List<EsdhParty> SupplUnits { get; set; }

      public List<EsdhParty> SupplCaseWorkers { get; set; }

      public bool SkipInboxForCaseWorkers { get; set; }

      public List<EsdhParty> InvolvedParties { get; set; }

      public List<KeyWord> Keywords { get; set; }

      public F2Dossier.SecurityGroupActions SecurityGroupAction { get; set; }

      private List<NodeAccess> _newDossierSecurityGroups = null;
      public List<NodeAccess> NewDossierSecurityGroups
      {
        get
        {
          // The list is created on first read, so the getter never returns null, even after null
          // is assigned through the setter.
          if (_newDossierSecurityGroups == null) _newDossierSecurityGroups = new List<NodeAccess>();

          return _newDossierSecurityGroups;
        }

        set
        {
          _newDossierSecurityGroups = value;
        }
      }

      public string ExtensionData { get; set; }

      public string DossierDocumentLanguage { get; set; }

      public bool AssertDossierIsNotLocked { get; set; }

      public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

      public bool AboutToSend { get; set; }

      public bool AllowUserNotInGroups { get; set; }

      public bool FailOnDefaultTitle { get; set; }

      public bool CreateCaseCopyId { get; set; }

      public bool SkipCaseHelp { get; set; }
    }

    public class SecureEmailWrapperInfo
    {
      public string OriginalSubject;
      public string OriginalSenderName;
      public string OriginalSenderEmail;
    }

    private List<EsdhParty> ExpandDistributionListsGetUsersInAuthorityOnly(List<EsdhParty> inputParties)
    {
      // A null list throws here. An empty list yields an empty result.
      Condition.Requires(inputParties, "inputParties").IsNotNull();

      var finalReceivers = new List<EsdhParty>();
      foreach (var p in inputParties)
      {
        // Parties without a DocId are silently dropped.
        if (p.DocId != null)
        {
          if (p.IsDistributionList)
          {
            var recipients =
                DistributionListService.ExpandDistributionList(p.DocId.Value, true, true, true);
            // Members expanded from a list are kept only if they are internal to the current
            // user's authority. For example, a list expanding to A (internal) and B (external)
            // plus an existing internal user C gives [A, C].
            finalReceivers.AddRange(recipients.Where(p => p.IsInternalToAuthority(CurrentUserInfo.AuthorityId)).ToList());
          }
          else
          {
            // A single party must both exist as a user and be internal to the authority. Otherwise
            // it is skipped.
            if (UserHandler.UserExists(p.DocId.Value) && p.IsInternalToAuthority(CurrentUserInfo.AuthorityId))
              finalReceivers.Add(p);
          }
        }
      }

      return finalReceivers;
    }

    /// <summary>
    /// What Copy works on: the active dossier, its new version and the result of copying its
    /// parties to it.
    /// </summary>
    private struct CopyArgs
    {
      public F2Dossier activeDossier;
      public long activeDossierNodeId;
      public F2Dossier dossierCopy;
      public EsdhPartyHandler.CopyDossierNodePartiesResult copyPartiesResult;
      public bool skipValidation;
    }

    /// <summary>
    /// The copy is saved first and then used as the target of the copies below. The active dossier
    /// is saved last, after its version number is raised. For example, version 3 becomes 4 while
    /// the copy keeps the values it was given.
    /// </summary>
    private void Copy(ref CopyArgs a)
    {
      UpdateInternal(
        a.dossierCopy,
        null,
        null,
        null,
        null,
        false,
        false, null);

      // Copies extension data from the active node to the copy's node; the first argument is
      // the dossier node type.
      ExtensionDataHandler.CopyToNewVersion(
        (int)NodeTypes.EsdhDossier,
        a.activeDossierNodeId,
          a.dossierCopy.NodeId);
      new Dossier.DossierMailOptionsHandler().Copy(a.activeDossierNodeId, a.dossierCopy.NodeId);
      // Passes on whether the party copy produced any receivers, so the copied delivery options
      // can depend on that.
      DeliveryOptionsService.Copy(a.activeDossierNodeId, a.dossierCopy.NodeId, a.copyPartiesResult.HasReceivers);
      a.activeDossier.VersionNumber++;
      // In this save the sixth argument is !skipValidation, whereas the copy's save above passes
      // false in that position.
      UpdateInternal(
        a.activeDossier,
        null,
        null,
        null,
        null,
        !a.skipValidation,
        false, null);
    }
  }
}
