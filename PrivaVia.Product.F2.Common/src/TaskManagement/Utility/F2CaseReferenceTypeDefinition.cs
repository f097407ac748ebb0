/*
 * Type definition for "F2Case" in the rules expressions. Its member table gives the expression
 * type of each member name for checking expressions, and GetMembersDict builds the matching
 * runtime values under the same keys. HasMemberInfo and GetMemberInfo read only that table, and
 * any name not in it gets UnknownType. ProgressCode and Responsible are nested reference types, so
 * an expression can reach into them. The three semicolon-separated text fields become string
 * lists. AreEqual reports any two values as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility;

public class F2CaseReferenceTypeDefinition : IReferenceTypeDefinition
{
    public string Name =>  "F2Case";

    public object Coerce(string identifierName, object value, bool silent)
    {
        throw new System.NotImplementedException();
    }

    public bool AreEqual(object left, object right)
    {
        return true;
    }

    /// <summary>
    /// These key strings are shared by the type table and by the value dictionary. Changing one
    /// changes the member name on both sides at once. Static initialization runs before any
    /// instance exists, so the instance Members initializer below can use these keys.
    /// </summary>
    private static string caseNumberKey = "CaseNumber";
    private static string caseWorkerKey = "CaseWorker";
    private static string closedKey = "Closed";
    private static string closedDateKey = "ClosedDate";
    private static string cprNumberKey = "CprNumber";
    private static string createdByUserNameKey = "CreatedByUserName";
    private static string createdDateKey = "CreatedDate";
    private static string deletionActionKey = "DeletionAction";
    private static string deadlineKey = "Deadline";
    private static string externalAccessCodeKey = "ExternalAccessCode";
    private static string externalIdKey = "ExternalId";
    private static string journalPlanKey = "JournalPlan";
    private static string journalPlanCodeKey = "JournalPlanCode";
    private static string keywordsKey = "Keywords";
    private static string lastUpdatedByUserNameKey = "LastUpdatedByUserName";
    private static string modifiedDateKey = "ModifiedDate";
    private static string previousCaseNumberKey = "PreviousCaseNumber";
    private static string processInstructionsKey = "ProcessInstructions";
    private static string progressCodeKey = "ProgressCode";
    private static string responsibleKey = "Responsible";
    private static string supplementaryCaseWorkerNamesKey = "SupplementaryCaseWorkerNames";
    private static string titleKey = "Title";

    /// <summary>
    /// Built per instance. Three members are string lists, and ProgressCode and Responsible map to
    /// reference type instances, so expressions such as ProgressCode.Code resolve against their own
    /// definitions. The key set must match GetMembersDict, or a member that type-checks will have
    /// no value.
    /// </summary>
    private Dictionary<string, ExpressionType> Members =
        new Dictionary<string, ExpressionType>
        {
            { caseNumberKey, ExpressionType.StringType },
            { caseWorkerKey, ExpressionType.StringType },
            { closedKey, ExpressionType.BoolType },
            { closedDateKey, ExpressionType.DateType},
            { cprNumberKey, ExpressionType.StringType},
            { createdByUserNameKey, ExpressionType.StringType },
            { createdDateKey, ExpressionType.DateType },
            { deadlineKey, ExpressionType.DateType },
            { deletionActionKey, ExpressionType.StringType},
            { externalAccessCodeKey, ExpressionType.IntegerType },
            { externalIdKey, ExpressionType.StringType },
            { journalPlanKey, ExpressionType.StringType },
            { journalPlanCodeKey, ExpressionType.IntegerType },
            { keywordsKey, new ListType(keywordsKey, ExpressionType.StringType) },
            { lastUpdatedByUserNameKey, ExpressionType.StringType },
            { modifiedDateKey, ExpressionType.DateType },
            { previousCaseNumberKey, ExpressionType.StringType },
            { processInstructionsKey, new ListType(processInstructionsKey, ExpressionType.StringType) },
            { progressCodeKey, new F2CaseProgressCodeReferenceType() },
            { responsibleKey, new F2CaseResponsibleReferenceType() },
            { supplementaryCaseWorkerNamesKey, new ListType(supplementaryCaseWorkerNamesKey, ExpressionType.StringType) },
            { titleKey , ExpressionType.StringType },
            
        };

    public bool HasMemberInfo(string identifierName, IReferenceTypeEnvironment env)
    {
        return Members.ContainsKey(identifierName);
    }

    /// <summary>
    /// Names are matched case-sensitively with the dictionary's default comparer; for example,
    /// "title" gives UnknownType.
    /// </summary>
    public ExpressionType GetMemberInfo(string identifierName, IReferenceTypeEnvironment env)
    {
        if (Members.TryGetValue(identifierName, out var value))
            return value;
        
        return ExpressionType.UnknownType;
    }

    /// <summary>
    /// Splits each list field on ';' and trims each part. For example, "a; b;c" gives ["a","b","c"]
    /// and "a;;b" gives ["a","","b"], while "" gives [""] and null gives an empty list. Progress
    /// code and responsible are wrapped in reference type values, so their members can be accessed
    /// by name.
    /// </summary>
    public IReadOnlyDictionary<string, object> GetMembersDict(
        string caseNumber,
        string caseWorker,
        bool closed,
        DateTime? closedDate,
        string cprCvrNumber,
        string createdByUserName,
        DateTime createdDate,
        DateTime? deadline,
        string deletionAction,
        int? externalAccessCode,
        string externalId,
        string journalPlan,
        int? journalPlanCode,
        string keywords,
        string lastUpdatedByUserName,
        DateTime modifiedDate,
        string previousCaseNumber,
        string processInstructions,
        string progressCode,
        string progressCodeTitle,
        string responsibleName,
        string responsibleUnit,
        string supplementaryCaseWorkerNames,
        string title)
    {
        IReadOnlyDictionary<string, object> members = new Dictionary<string, object>
        {
            { caseNumberKey, caseNumber },
            { caseWorkerKey, caseWorker },
            { closedKey, closed },
            { closedDateKey, closedDate},
            { cprNumberKey, cprCvrNumber},
            { createdByUserNameKey, createdByUserName },
            { createdDateKey, createdDate },
            { deadlineKey, deadline },
            { deletionActionKey, deletionAction},
            { externalAccessCodeKey, externalAccessCode },
            { externalIdKey, externalId },
            { journalPlanKey, journalPlan },
            { journalPlanCodeKey, journalPlanCode },
            { keywordsKey, keywords is null ? new List<string>() : keywords.Split(';').Select(k => k.Trim()).ToList() },
            { lastUpdatedByUserNameKey, lastUpdatedByUserName },
            { modifiedDateKey, modifiedDate },
            { previousCaseNumberKey, previousCaseNumber },
            { processInstructionsKey, processInstructions is null ? new List<string>() : processInstructions.Split(';').Select(p => p.Trim()).ToList() },
            { progressCodeKey, new F2CaseProgressCodeReferenceType(progressCode, progressCodeTitle) },
            { responsibleKey, new F2CaseResponsibleReferenceType(responsibleName, responsibleUnit) },
            { supplementaryCaseWorkerNamesKey, supplementaryCaseWorkerNames is null ? new List<string>() : supplementaryCaseWorkerNames.Split(';').Select(p => p.Trim()).ToList() },
            { titleKey , title },
        };
        
        return members;
    }
}
