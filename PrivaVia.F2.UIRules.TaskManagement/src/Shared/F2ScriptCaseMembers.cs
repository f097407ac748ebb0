/*
 * Names the members a script can reach on a case object: readable properties first, then methods
 * that change its lists and state. Each value equals its member name. Several values, such as Id,
 * Title, Responsible and Keywords, are identical to those in F2ScriptDossierMembers. The bare
 * string therefore does not say which object it came from, and the containing class only groups
 * the names.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptCaseMembers
{
    public const string Id = "Id";
    public const string CaseNumber = "CaseNumber";
    public const string Title = "Title";
    public const string Deadline = "Deadline";
    public const string CreatedDate = "CreatedDate";
    public const string ModifiedDate = "ModifiedDate";
    public const string CprNumber = "CprNumber";
    public const string ExternalId = "ExternalId";
    public const string Closed = "Closed";
    public const string JournalPlan = "JournalPlan";
    public const string ProcessInstructions = "ProcessInstructions";
    public const string DeletionAction = "DeletionAction";
    public const string Keywords = "Keywords";
    public const string TaskGuideKey = "TaskGuideKey";
    public const string ExternalAccess = "ExternalAccess";
    public const string PreviousCaseNumber = "PreviousCaseNumber";
    public const string ProgressCode = "ProgressCode";
    public const string FieldData = "FieldData";
    public const string FieldDataRecordScope = "FieldDataRecordScope";
    public const string Variables = "Variables";
    public const string Responsible = "Responsible";
    public const string SupplementaryCaseWorkers = "SupplementaryCaseWorkers";
    public const string InvolvedParties = "InvolvedParties";
    public const string AccessRestrictions = "AccessRestrictions";

    // Cases methods
    public const string SetResponsible = "SetResponsible";
    /// <summary>
    /// Single-valued Responsible is changed by a Set/Clear pair. Each list property (case workers,
    /// parties, process instructions, access restrictions, keywords) gets an Add/Clear pair, e.g.
    /// AddKeyword and ClearKeywords for Keywords.
    /// </summary>
    public const string ClearResponsible = "ClearResponsible";
    public const string AddSupplementaryCaseWorker = "AddSupplementaryCaseWorker";
    public const string ClearSupplementaryCaseWorkers = "ClearSupplementaryCaseWorkers";
    public const string AddInvolvedParty = "AddInvolvedParty";
    public const string ClearInvolvedParties = "ClearInvolvedParties";
    public const string AddProcessInstruction = "AddProcessInstruction";
    public const string ClearProcessInstructions = "ClearProcessInstructions";
    public const string AddAccessRestriction = "AddAccessRestriction";
    public const string ClearAccessRestrictions = "ClearAccessRestrictions";
    public const string AddKeyword = "AddKeyword";
    public const string ClearKeywords = "ClearKeywords";
    /// <summary>
    /// Open, Close and Navigation are the only names in this section without an Add, Set or Clear
    /// prefix.
    /// </summary>
    public const string Open = "Open";
    public const string Close = "Close";
    public const string Navigation = "Navigation";
}
