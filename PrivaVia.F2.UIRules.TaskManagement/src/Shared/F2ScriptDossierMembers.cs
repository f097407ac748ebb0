/*
 * Names the members a script can reach on a dossier object: properties first, then mutating
 * methods. Each value equals its member name. Many names also appear in F2ScriptCaseMembers with
 * the same text, such as "Title", "Keywords" and "PreviousCaseNumber". The string alone does not
 * say which class it came from; code that compares these constants sees only the text.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptDossierMembers
{
    public const string Id = "Id";
    public const string Title = "Title";
    public const string Deadline = "Deadline";
    public const string LetterDate = "LetterDate";
    public const string ReceivedDate = "ReceivedDate";
    public const string SentDate = "SentDate";
    public const string ReminderDate = "ReminderDate";
    public const string Status = "Status";
    public const string Archived = "Archived";
    public const string CprNumber = "CprNumber";
    public const string Type = "Type";
    public const string AccessLevel = "AccessLevel";
    public const string PreviousCaseNumber = "PreviousCaseNumber";
    public const string ExternalAccess = "ExternalAccess";
    public const string Responsible = "Responsible";
    /// <summary>
    /// Sender, like Responsible, holds one party, while the receiver lists and supplementary lists
    /// that follow hold many.
    /// </summary>
    public const string Sender = "Sender";
    public const string Receivers = "Receivers";
    public const string CcReceivers = "CcReceivers";
    public const string BccReceivers = "BccReceivers";
    public const string SupplementaryCaseWorkers = "SupplementaryCaseWorkers";
    public const string SupplementaryUnits = "SupplementaryUnits";
    public const string InvolvedParties = "InvolvedParties";
    public const string AccessRestrictions = "AccessRestrictions";
    public const string InheritAccessRestrictions = "InheritAccessRestrictions";
    public const string MatterNumber = "MatterNumber";
    public const string VersionNumber = "VersionNumber";
    public const string CreatedDate = "CreatedDate";
    public const string ModifiedDate = "ModifiedDate";
    public const string Text = "Text";
    public const string Navigation = "Navigation";
    public const string ProcessStep = "ProcessStep";
    public const string Documents = "Documents";
    public const string Keywords = "Keywords";

    // Letter methods
    public const string SetResponsible = "SetResponsible";
    /// <summary>
    /// Single-valued properties take SetX and ClearX, and every list property gets AddX for one
    /// item plus ClearX, e.g. AddCcReceiver and ClearCcReceivers for CcReceivers. Each value must
    /// match the member name character for character, because lookups compare strings.
    /// </summary>
    public const string ClearResponsible = "ClearResponsible";
    public const string SetSender = "SetSender";
    public const string ClearSender = "ClearSender";
    public const string AddReceiver = "AddReceiver";
    public const string ClearReceivers = "ClearReceivers";
    public const string AddCcReceiver = "AddCcReceiver";
    public const string ClearCcReceivers = "ClearCcReceivers";
    public const string AddBccReceiver = "AddBccReceiver";
    public const string ClearBccReceivers = "ClearBccReceivers";
    public const string AddSupplementaryCaseWorker = "AddSupplementaryCaseWorker";
    public const string ClearSupplementaryCaseWorkers = "ClearSupplementaryCaseWorkers";
    public const string AddSupplementaryUnit = "AddSupplementaryUnit";
    public const string ClearSupplementaryUnits = "ClearSupplementaryUnits";
    public const string AddInvolvedParty = "AddInvolvedParty";
    public const string ClearInvolvedParties = "ClearInvolvedParties";
    public const string AddAccessRestriction = "AddAccessRestriction";
    public const string ClearAccessRestrictions = "ClearAccessRestrictions";
    public const string AddKeyword = "AddKeyword";
    public const string ClearKeywords = "ClearKeywords";
    /// <summary>
    /// Unlike the Set, Add and Clear names above, this one matches no property constant in this
    /// class.
    /// </summary>
    public const string DocumentsPermanentlyLocked = "DocumentsPermanentlyLocked";

    /// <summary>
    /// Set apart by a blank line. Like the names above, its value is exactly the member name a
    /// script writes.
    /// </summary>
    public const string PostMergeAndPermanentlyLockDocuments = "PostMergeAndPermanentlyLockDocuments";
}
