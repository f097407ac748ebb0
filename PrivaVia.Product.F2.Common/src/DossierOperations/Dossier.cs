/*
 * Argument and result types for dossier operations, mostly passive property bags filled by callers
 * and read elsewhere. SendWithCheckArgs writes its own XML with the runtime type as root element.
 * Its Deserialize probes that root against a fixed list of known types and builds the first that
 * matches. The ReplayableActionArgs hierarchy fixes each action's ReplayActionsEnum value in its
 * constructor. It serializes itself with ToXml, and each dossier-level subclass supplies an error
 * message format string for the case where the dossier is being edited. Several types keep a
 * parameterless constructor only so XML or other serializers can create them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;
using System.Xml;
using System.Web;
using System.IO;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
  /// <summary>
  /// Flags recording which kinds of change occurred when a dossier was opened.
  /// </summary>
  public class DossierOpenedResult
  {
    public bool AutoLocationsDeleted { get; set; }
    public bool DossierReadChanged { get; set; }
    public bool NodeInfoForPartyDeleted { get; set; }
    public bool NodeInfoForOrganizationDeleted { get; set; }
    public bool DossierRemovedFromBin { get; set; }

    /// <summary>
    /// True when any one of the five flags is set; for example, only DossierRemovedFromBin true
    /// still yields true, and all five false yields false.
    /// </summary>
    public bool SomethingChanged()
    {
      return (this.AutoLocationsDeleted || this.DossierReadChanged || this.NodeInfoForPartyDeleted || this.NodeInfoForOrganizationDeleted) || this.DossierRemovedFromBin;
    }
  }

  /// <summary>
  /// Each XmlInclude lets an XmlSerializer built for SendWithCheckArgs write and read the listed
  /// derived types. Without it, serializing a derived instance through a base-type serializer
  /// throws InvalidOperationException.
  /// </summary>
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.OutputManager.DispatchArgs))]
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.DigitalMail.DigitalMailDispatchArgs))]
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.NgDP.NgDPDispatchArgs))]
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.Requisitions.SendDistributedRequisitionArgs))]
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.Requisitions.SendIncomingDistributedRequisitionAnswerArgs))]
  [System.Xml.Serialization.XmlInclude(typeof(PrivaVia.Product.F2.Common.M4Mail.M4MailDispatchArgs))]
  public class SendWithCheckArgs : IHasPartiesWithoutAccessArgs
  {
    public long DossierNodeId { get; set; }
    public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
    public MetadataRemoverCheckArgs MetadataRemoverArgs { get; set; }
    public bool DossierWasJustCreated { get; set; }
    public bool CloseDossier { get; set; }
    public string UnfinishedApprovalProcess_ExceptionOverrideMD5 { get; set; }
    public bool IsQuickMail { get; set; }

    /// <summary>
    /// Public parameterless constructor required by XmlSerializer, which Serialize and Deserialize
    /// both use.
    /// </summary>
    public SendWithCheckArgs()
    {
    }

    public SendWithCheckArgs(long dossierNodeId, bool dossierWasJustCreated, bool closeDossier, PartiesWithoutAccessArgs partiesWithoutAccessArgs, bool isQuickMail)
    {
      this.DossierNodeId = dossierNodeId;
      this.DossierWasJustCreated = dossierWasJustCreated;
      this.CloseDossier = closeDossier;
      this.PartiesWithoutAccessArgs = partiesWithoutAccessArgs;
      this.IsQuickMail = isQuickMail;
    }

    /// <summary>
    /// Serializes with this.GetType(), so a derived instance such as DispatchArgs gets its own
    /// class name as root element rather than SendWithCheckArgs. Deserialize relies on that root
    /// name to pick the type back.
    /// </summary>
    public string Serialize()
    {
      // The output is indented, and because the writer targets a StringWriter the XML declaration
      // reports UTF-16.
      using (var stringWriter = new StringWriter())
      using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = true }))
      {
        var serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());
        serializer.Serialize(xmlWriter, this);
        return stringWriter.ToString();
      }
    }

    /// <summary>
    /// Rebuilds an instance from Serialize output by trying each known type in list order and using
    /// the first serializer whose CanDeserialize accepts the root element. A type added to the
    /// XmlInclude attributes must also be added here, or its XML will not be recognised.
    /// </summary>
    public static SendWithCheckArgs Deserialize(string s)
    {
      var knownTypes = new Type[]
      {
        typeof(SendWithCheckArgs),
        typeof(PrivaVia.Product.F2.Common.OutputManager.DispatchArgs),
        typeof(PrivaVia.Product.F2.Common.DigitalMail.DigitalMailDispatchArgs),
        typeof(PrivaVia.Product.F2.Common.NgDP.NgDPDispatchArgs),
        typeof(PrivaVia.Product.F2.Common.Requisitions.SendDistributedRequisitionArgs),
        typeof(PrivaVia.Product.F2.Common.Requisitions.SendIncomingDistributedRequisitionAnswerArgs),
        typeof(PrivaVia.Product.F2.Common.M4Mail.M4MailDispatchArgs)
      };

      // One reader is shared by every probe; CanDeserialize only inspects the root element without
      // consuming it, so each later type can still test the same document.
      using (var xmlReader = XmlReader.Create(new StringReader(s)))
      {
        foreach (var knownType in knownTypes)
        {
          var xmlSerializer = new System.Xml.Serialization.XmlSerializer(knownType);
          if (xmlSerializer.CanDeserialize(xmlReader))
            return xmlSerializer.Deserialize(xmlReader) as SendWithCheckArgs;
        }
        // Reached when the root element matches none of the listed types; callers then receive
        // null instead of an exception.
        return null;
      }
    }


  }

  /// <summary>
  /// Reopen action; its constructor fixes the replay type to ReopenDossier.
  /// </summary>
  public class ReopenDossierArgs : ReplayableDossierActionArgs
  {
    public ReopenDossierArgs()
      : base(ReplayActionsEnum.ReopenDossier)
    {

    }

    /// <summary>
    /// Composite format string with a single {0} placeholder.
    /// </summary>
    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot reopen the dossier '{0}' because you are currently editing it."; } }
  }

  public class RemoveDossierFromMyOutboxArgs
  {
    public long DossierNodeId { get; set; }
  }

  public class MarkDossiersAsReadArgs
  {
    public List<long> DossierNodeIds { get; set; }
    public UnreadStatus Status { get; set; }

  }

  /// <summary>
  /// Everything here is a public field initialised to null, 0 or false, so any part a caller leaves
  /// unset reaches the receiving code in that default state.
  /// </summary>
  public class SaveDossierAndFriendsArgs
  {
    public long DossierNodeId = 0;
    public F2Dossier Dossier = null;
    public EsdhParty Responsible = null;
    public EsdhParty Sender = null;
    public List<EsdhParty> Recievers = null;
    public List<EsdhParty> CcList = null;
    public List<EsdhParty> BccList = null;
    public EsdhParty ReceiverRegistration = null;
    public List<EsdhParty> SupplUnits = null;
    public List<EsdhParty> SupplCaseWorkers = null;
    public List<EsdhParty> InvolvedParties = null;
    public List<KeyWord> KeyWords = null;
    /// <summary>
    /// No initializer, so it starts at the enum's zero value.
    /// </summary>
    public F2Dossier.SecurityGroupActions SecurityGroupAction;
    public List<NodeAccess> NewDossierSecurityGroups = null;
    public PrivaVia.Product.F2.Common.Cases.CreateNewDocumentFromTemplateArgs NewDocumentFromTemplateArgs { get; set; }
    /// <summary>
    /// Set when called from 'Send with options' dialog box
    /// </summary>
    public DeliveryOptionsDTO DeliveryOptions = null;
    /// <summary>
    /// Set when called from 'Mail options' dialog box
    /// </summary>
    public DossierMailOptionsDTO MailOptions = null;

    /// <summary>
    /// Set when called from any 'Mail' dialog boxes containing the output manager
    /// </summary>
    public OutputManagerSaveArgs OutputManagerOptions = null;

    public PrivaVia.Product.F2.Common.NgDP.NgDPDataSaveArgs NgDPDataSaveArgs = null;
    public PrivaVia.Product.F2.Common.BOM.BOMCaseSaveDossierArgs BomArgs = null;

    public string ExtensionData;
    public bool AboutToSend = false;
    public bool CreateCaseCopyId = false;
    public PrivaVia.Product.F2.Common.DossierOperations.PartiesWithoutAccessArgs PartiesWithoutAccessArgs = null;
    /// <summary>
    /// Nullable, giving three states: null (unset), true or false.
    /// </summary>
    public bool? FailOnDefaultTitle = null;
    /// <summary>
    /// The dossier document version that is currently in edit. Savings will fail if this differs from what is sent
    /// on the next save.
    /// </summary>
    public string DossierDocumentLanguage;
    public List<WorkingDocumentIdentificationInfo> WorkingDocumentIdentificationList;
    public long? WorkingDossierDocumentNodeIdForceSavedAlready = null;
    public long? WorkingApprovalDocumentNodeIdForceSavedAlready = null;
    public string ApprovalProcessDocumentLanguage = null;
  }

  /// <summary>
  /// Identifies one working document by node id, version number, MD5 value and document type.
  /// </summary>
  public class WorkingDocumentIdentificationInfo
  {
    public long DocumentNodeId { get; set; }
    public short DocumentVersion { get; set; }
    public string WorkingDocumentMD5 { get; set; }
    public F2DocumentType DocumentType { get; set; }
    public bool AllowInactiveVersionPromotion { get; set; }
  }

  /// <summary>
  /// Outcome of a dossier save; the parameterless constructor chains to the bool one with true, so
  /// new SaveDossierResult() reports Ok true while new SaveDossierResult(false) reports Ok false.
  /// </summary>
  public class SaveDossierResult
  {
    /// <summary>
    /// Has true if a new version of a document has been created.
    /// </summary>
    public bool NewVersionCreated { get; set; }
    /// <summary>
    /// If true then NodeId of generated document can be found in DocumentFromTemplateNodeId
    /// </summary>
    public long? DocumentFromTemplateNodeId { get; set; }
    public SaveDossierResult() : this(true) { }
    public SaveDossierResult(bool ok) { this.Ok = ok; }
    /// <summary>
    /// If false an error occured. This should not happen unless there is an introduced bug.
    /// </summary>
    public bool Ok { get; set; }
  }

  public class PartiesWithoutAccessArgs
  {
    /// <summary>
    /// Values are explicit, so each mode keeps its number regardless of declaration order;
    /// KeepParties is 0 and is therefore the default Mode of a new instance.
    /// </summary>
    public enum AccessHandlingModeType
    {
      KeepParties = 0,
      AddParties = 1,
      IgnoreAccessRestriction = 2,
      SkipGeneralAccessCheck = 3,
      ReturnWarnings = 4
    }

    public AccessHandlingModeType Mode { get; set; }
    public string ErrorMd5Checksum { get; set; }

    /// <summary>
    /// Leaves Mode at KeepParties and ErrorMd5Checksum null.
    /// </summary>
    public PartiesWithoutAccessArgs()
    {

    }

    /// <summary>
    /// Private, so outside code reaches a mode-only instance through Ignore() alone.
    /// </summary>
    private PartiesWithoutAccessArgs(AccessHandlingModeType mode)
    {
      this.Mode = mode;
    }

    public PartiesWithoutAccessArgs(AccessHandlingModeType mode, string md5)
    {
      this.Mode = mode;
      this.ErrorMd5Checksum = md5;
    }

    /// <summary>
    /// Builds an instance with Mode IgnoreAccessRestriction and a null ErrorMd5Checksum.
    /// </summary>
    public static PartiesWithoutAccessArgs Ignore()
    {
      return new PartiesWithoutAccessArgs(AccessHandlingModeType.IgnoreAccessRestriction);
    }

  }

  /// <summary>
  /// Empty() returns both lists non-null with zero capacity, so callers can enumerate them without
  /// null checks. DossierLastUpdated stays DateTime.MinValue, the user id 0 and the user name null.
  /// </summary>
  public class PartiesWithoutAccessResult
  {
    public static PartiesWithoutAccessResult Empty()
    {
      return new PartiesWithoutAccessResult
      {
        PartiesAddedToAccessRestriction = new List<EsdhParty>(0),
        NodeAccessAdded = new List<NodeAccess>(0)
      };
    }

    public List<EsdhParty> PartiesAddedToAccessRestriction { get; set; }
    public List<NodeAccess> NodeAccessAdded { get; set; }
    public DateTime DossierLastUpdated { get; set; }
    public int DossierLastUpdatedByUserId { get; set; }
    public string DossierLastUpdatedByUserName { get; set; }

  }

  /// <summary>
  /// Passes ReplayActionsEnum.Unknown to the base, unlike reopen and rename, which pass specific
  /// values.
  /// </summary>
  public class ReplyMailDossierArgs : ReplayableDossierActionArgs
  {
    public ReplyMailDossierArgs() : base(ReplayActionsEnum.Unknown)
    {
    }

    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot create a reply for the mail '{0}' because you are currently editing it."; } }

  }

  /// <summary>
  /// Also uses ReplayActionsEnum.Unknown; NewAccessType adds the access type selected for the
  /// forwarded mail.
  /// </summary>
  public class ForwardMailDossierArgs : ReplayableDossierActionArgs
  {
    public ForwardMailDossierArgs() : base(ReplayActionsEnum.Unknown)
    {
    }

    public F2Dossier.AccessTypes NewAccessType { get; set; }

    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot forward the mail '{0}' because you are currently editing it."; } }

  }

  /// <summary>
  /// Both constructors fix the replay type to RenameDossier; the parameterless one leaves
  /// NewDossierTitle null for a serializer to fill.
  /// </summary>
  public class RenameDossierArgs : PrivaVia.Product.F2.Common.DossierOperations.ReplayableDossierActionArgs
  {
    public string NewDossierTitle { get; set; }

    public RenameDossierArgs() : base (ReplayActionsEnum.RenameDossier)
    {

    }

    public RenameDossierArgs(string newDossierTitle) : base(ReplayActionsEnum.RenameDossier)
    {
      NewDossierTitle = newDossierTitle;
    }

    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot rename the dossier '{0}' because you are currently editing it."; } }

  }

  /// <summary>
  /// Pairs a dossier node id with a plain-mail flag; the parameterless constructor leaves them at 0
  /// and false.
  /// </summary>
  public class UpdatePlainMailArgs
  {
    public long Dossier_NodeId { get; set; }
    public bool PlainMail { get; set; }

    public UpdatePlainMailArgs()
    {
    }

    public UpdatePlainMailArgs(long dossier_NodeId, bool plainMail)
    {
      Dossier_NodeId = dossier_NodeId;
      PlainMail = plainMail;
    }
  }

  public class GetSubNodesForF2DossierArgs
  {
    public long DossierNodeId { get; set; }
    public bool IncludeApprovalProcessDocument { get; set; }
  }

  /// <summary>
  /// The parameterless constructor leaves Dossier_NodeId at 0.
  /// </summary>
  public class GetDossierMailOptionsArgs
  {
    public GetDossierMailOptionsArgs()
    {
    }
    public GetDossierMailOptionsArgs(long dossierNodeId)
    {
      Dossier_NodeId = dossierNodeId;
    }
    public long Dossier_NodeId { get; set; }
  }

  /// <summary>
  /// The constructor starts FormatOptions as an empty list, so it is non-null unless reassigned;
  /// Action starts at its enum's zero value.
  /// </summary>
  public class MetadataRemoverCheckArgs
  {
    public MetadataRemoverCheckArgs()
    {
      FormatOptions = new List<DocumentFormatOptionsDTO>();
    }
    public List<DocumentFormatOptionsDTO> FormatOptions { get; set; }
    public MetadataRemoverAction Action { get; set; }

  }

  /// <summary>
  /// The constructor creates four separate empty lists; nothing in this class keeps AllReceivers
  /// consistent with the To, Cc and Bcc lists. Sender starts null and HasExternalReceiver false.
  /// </summary>
  public class SenderAndReceivers
  {
    public SenderAndReceivers()
    {
      ToReceivers = new List<EsdhParty>();
      CcReceivers = new List<EsdhParty>();
      BccReceivers = new List<EsdhParty>();
      AllReceivers = new List<EsdhParty>();
    }
    public EsdhParty Sender { get; set; }
    public List<EsdhParty> ToReceivers { get; set; }
    public List<EsdhParty> CcReceivers { get; set; }
    public List<EsdhParty> BccReceivers { get; set; }
    public List<EsdhParty> AllReceivers { get; set; }
    public bool HasExternalReceiver { get; set; }
  }

  public class GetDeliveryOptionsArgs
  {
    public long DossierNodeId { get; set; }
    public bool HasReceivers { get; set; }
  }

  public class SetNewDeliveryTypeArgs
  {
    public long DossierNodeId { get; set; }
    public DeliveryTypes DeliveryType { get; set; }
  }

  public class SetNewDeliveryTypeResult
  {
    /// <summary>
    /// Obsolete parameterless constructor kept for serializers; it leaves both properties null.
    /// </summary>
    [Obsolete("For serialization only")]
    public SetNewDeliveryTypeResult() { }

    public SetNewDeliveryTypeResult(F2Dossier.LastUpdatedByInfoWithUserName lastUpdated, PrivaVia.Product.F2.Common.NgDP.NgDPDossierDataDTO newNgDPDossierData)
    {
      LastUpdated = lastUpdated;
      NewNgDPDossierData = newNgDPDossierData;
    }

    public F2Dossier.LastUpdatedByInfoWithUserName LastUpdated { get; set; }
    public PrivaVia.Product.F2.Common.NgDP.NgDPDossierDataDTO NewNgDPDossierData { get; set; }
  }

  /// <summary>
  /// Replay type SetDossierResponsible; CaseWorkerMembershipId is nullable, so it may be left unset
  /// while NewResponsibleDocId is always present.
  /// </summary>
  public class SetDossierResponsibleArgs : ReplayableDossierActionArgs
  {
    public SetDossierResponsibleArgs()
      : base(ReplayActionsEnum.SetDossierResponsible)
    {

    }

    public int NewResponsibleDocId { get; set; }
    public int? CaseWorkerMembershipId { get; set; }
    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot change responsible on the dossier '{0}' because you are currently editing it."; } }
  }

  public class UnarchiveDossierArgs : ReplayableDossierActionArgs
  {
    public UnarchiveDossierArgs()
      : base(ReplayActionsEnum.UnArchiveDossier)
    {

    }
    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot unjournalize the dossier '{0}' because you are currently editing it."; } }

  }

  public class UnlinkCaseFromDossierArgs : ReplayableDossierActionArgs
  {
    public UnlinkCaseFromDossierArgs()
      : base(ReplayActionsEnum.UnlinkCaseFromDossier)
    {

    }
    public override string ErrorMessageMaskWhenDossierIsInEdit { get { return "Cannot unlink the dossier '{0}' from case because you are currently editing it."; } }

  }

  /// <summary>
  /// ReplayActionType is get-only and set once in the constructor. XmlSerializer writes only public
  /// read/write members, so ToXml omits it, as well as the derived error masks. On deserialization
  /// the value comes back from the derived class's parameterless constructor.
  /// </summary>
  public abstract class ReplayableActionArgs
  {
    /// <summary>
    /// Nullable, so the args can exist with no mass-operation status id.
    /// </summary>
    public long? MassOperationItemStatusId { get; set; }

    public ReplayActionsEnum ReplayActionType { get; }

    public ReplayableActionArgs(ReplayActionsEnum replayActionType)
    {
      ReplayActionType = replayActionType;

    }

    /// <summary>
    /// Serializes the runtime type without indentation, unlike SendWithCheckArgs.Serialize; a new
    /// XmlSerializer is constructed on every call.
    /// </summary>
    public string ToXml()
    {
      var xs = new System.Xml.Serialization.XmlSerializer(GetType());
      using (var stringWriter = new StringWriter())
      using (var xmlWriter = XmlWriter.Create(stringWriter))
      {
        xs.Serialize(xmlWriter, this);
        return stringWriter.ToString();
      }
    }
  }

  /// <summary>
  /// Case-level replayable args; adds the case node id to the base replay type.
  /// </summary>
  public abstract class ReplayableCaseActionArgs : ReplayableActionArgs
  {
    public ReplayableCaseActionArgs(ReplayActionsEnum replayActionType)
        : base(replayActionType)
    {
    }

    public long CaseNodeId { get; set; }
  }

  /// <summary>
  /// Dossier-level replayable args; each concrete subclass must supply the format string shown when
  /// the dossier is being edited.
  /// </summary>
  public abstract class ReplayableDossierActionArgs : ReplayableActionArgs
  {   
    public ReplayableDossierActionArgs(ReplayActionsEnum replayActionType) : base(replayActionType)
    {
    }

    public string DossierTitle { get; set; }
    public long DossierNodeId { get; set; }
    public abstract string ErrorMessageMaskWhenDossierIsInEdit { get; }
  }

  /// <summary>
  /// Protected constructor, so only subclasses create it; NodePartyId is nullable and may stay
  /// unset.
  /// </summary>
  public abstract class ReplayableRelatedDossierActionArgs : ReplayableDossierActionArgs
  {
    protected ReplayableRelatedDossierActionArgs(ReplayActionsEnum replayActionType) : base(replayActionType)
    {
    }

    public long? NodePartyId { get; set; }
  }

  /// <summary>
  /// Names a dossier plus a source and a target document node id for a display-index move.
  /// </summary>
  public class MoveDcoumentDisplayIndexArgs
  {
    public long DossierNodeId { get; set; }

    public long SourceDocumentNodeId { get; set; }

    public long TargetDocumentNodeId { get; set; }

    /// <summary>
    /// Instead of running DCManager.CanExecute test, will move documents
    /// Run only if you are sure current user has permission to move this documents
    /// </summary>
    public bool SkipCanExecuteTests { get; set; }

  }

  /// <summary>
  /// Holds the selected postal type and channel, both enum values.
  /// </summary>
  public class OutputManagerSaveArgs
  {
    public PrivaVia.Product.F2.Common.OutputManager.PostalType SelectedPostalType { get; set; }
    public PrivaVia.Product.F2.Common.OutputManager.ChannelSelectionType SelectedChannel { get; set; }
  }

}
