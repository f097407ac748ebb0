/*
 * Execute-task result extended with assigned party rows, the case's involved parties, a record
 * guid needing more information, a last-party flag and filtered party info. The optional values
 * start as null and the flag as false.
 */
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Cases;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class ExecuteCasePartyTaskResult : ExecuteTaskResult
{
    public List<CasePartyDynamicListDataDTO> AssignedParties { get; set; }
    public CaseInvolvedPartiesDTO CaseInvolvedPartiesDTO { get; set; }
    public Guid? RequireMoreInfoForRecordGuid { get; set; } = null;
    public bool IsLastParty { get; set; } = false;
    public FilteredPartyInfoDTO PartyInfo { get; set; } = null;
}
