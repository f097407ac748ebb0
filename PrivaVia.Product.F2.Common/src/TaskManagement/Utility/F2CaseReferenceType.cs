/*
 * Builds the "F2Case" value for the rules expressions. Both populated constructors flatten a case
 * into a member dictionary through F2CaseReferenceTypeDefinition.GetMembersDict, while the
 * parameterless one yields no members. ToString returns the definition's name.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility;

public class F2CaseReferenceType : ReferenceType
{
    public string Name => "F2Case";
    
    public IReadOnlyDictionary<string, object> Members { get; protected set; }
    
    /// <summary>
    /// Arguments are positional and must follow GetMembersDict's order. Closed is derived from
    /// Status == Closed. The flag selects ProgressCode.ExternalId or ProgressCode.Code as the
    /// progress code, with the description as its title. ProgressCode must be non-null here.
    /// </summary>
    public F2CaseReferenceType(F2Case f2Case, bool useProgressCodeExternalIdAsDefault)
        : base(new F2CaseReferenceTypeDefinition())
    {
        var definition = ReferenceTypeDefinition as F2CaseReferenceTypeDefinition;

        Members = definition.GetMembersDict(
            f2Case.F2CaseNumber,
            f2Case.CaseWorker, 
            f2Case.Status == CaseBase.CaseStatus.Closed,
            f2Case.ClosedDate,
            f2Case.CprCvrNumber,
            f2Case.CreatedByUserName,
            f2Case.CreatedDate,
            f2Case.Deadline,
            f2Case.DisposalCodeName,
            f2Case.DocumentAccessType,
            f2Case.ExternalId,
            f2Case.JournalPlan,
            f2Case.JournalPlanCode,
            f2Case.Keywords,
            f2Case.LastUpdatedByUserName,
            f2Case.LastUpdated,
            f2Case.PreviousCaseNumber,
            f2Case.ActionCodeNames,
            useProgressCodeExternalIdAsDefault ? f2Case.ProgressCode.ExternalId : f2Case.ProgressCode.Code,
            f2Case.ProgressCode.Description,
            f2Case.ResponsibleName,
            f2Case.ResponsibleUnit,
            f2Case.SupplementaryCaseWorkerNames,
            f2Case.Title);
    }
        
    /// <summary>
    /// For the DTO, the flag selects ProgressCodeCode when true and ProgressCodeTitle otherwise.
    /// ProgressCodeDescription becomes the progress code's title.
    /// </summary>
    public F2CaseReferenceType(F2CaseDTO f2Case, bool useProgressCodeExternalIdAsDefault)
        : base(new F2CaseReferenceTypeDefinition())
    {
        var definition = ReferenceTypeDefinition as F2CaseReferenceTypeDefinition;

        Members = definition.GetMembersDict(
            f2Case.CaseNumber,
            f2Case.CaseWorker, 
            f2Case.Closed,
            f2Case.ClosedDate,
            f2Case.CprCvrNumber,
            f2Case.CreatedByUserName,
            f2Case.CreatedDate,
            f2Case.Deadline,
            f2Case.DeletionAction,
            f2Case.ExternalAccessCode,
            f2Case.ExternalId,
            f2Case.JournalPlan,
            f2Case.JournalPlanCode,
            f2Case.Keywords,
            f2Case.LastUpdatedByUserName,
            f2Case.ModifiedDate,
            f2Case.PreviousCaseNumber,
            f2Case.ProcessInstructions,
            useProgressCodeExternalIdAsDefault ? f2Case.ProgressCodeCode : f2Case.ProgressCodeTitle,
            f2Case.ProgressCodeDescription,
            f2Case.ResponsibleName,
            f2Case.ResponsibleUnit,
            f2Case.SupplementaryCaseWorkerNames,
            f2Case.Title);
    }

    /// <summary>
    /// An empty dictionary rather than null, so member lookups miss instead of failing on null.
    /// </summary>
    public F2CaseReferenceType() : base(new F2CaseReferenceTypeDefinition())
    {
        Members = new Dictionary<string, object>();
    }
        
    public override string ToString()
    {
        return ReferenceTypeDefinition.Name;
    }
}
