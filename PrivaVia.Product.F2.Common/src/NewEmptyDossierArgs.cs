/*
 * Holds the options for creating a new empty dossier, on top of CreateNewDossierArgs. They cover
 * mail direction and privacy flags, which dossiers to attach and how, mail recipients and body,
 * delivery and post type, creator and access settings. Every member is a public field with a
 * default, so a caller sets only what differs.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
  public class NewEmptyDossierArgs : CreateNewDossierArgs
  {
    public bool IsOutgoingMail = false;
    public bool IsIncomingMail = false;
    public bool IsPrivate = false;
    public bool CreateDossierDocument = true;
    /// <summary>
    /// Null by default, meaning no dossiers to attach unless a caller supplies a list.
    /// </summary>
    public List<long> DossiersToAttach = null;
    public AttachType AttachType = AttachType.Dossier;

    public string ReceiverEmails = null;
    public string CcEmails = null;
    public string BccEmails = null;
    public string MailBody = null;
    public bool MailBodyIsHtml = false;
    public string Language = null;
    public bool IgnoreCaseHelp = false;
    public bool InsertDefaultSignature = false;

    public DossierOperations.DeliveryTypes DeliveryType = DossierOperations.DeliveryTypes.None;
    public NgDP.PostType? PostType = null;
    public bool CopyFormatOptionsToAttachedDossiersDocuments = false;
    public bool UseUserAsCreator = false;
    public F2Dossier.AccessTypes? AccessType = null;

    /// <summary>
    /// If true creates unique message ids
    /// </summary>
    public bool doCreateMessageIds = true;
  }
}
