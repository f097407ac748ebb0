/*
 * Execute-task arguments extended with a case-party action, an optional party, record and
 * continuation ids, and a case-parties timestamp.
 */
using PrivaVia.Product.F2.Common.Party;
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class ExecuteCasePartyTaskArgs : ExecuteTaskArgs {
    public ExecuteCasePartyActions Action { get; set; }
    public int? PartyDocId { get; set; } = null;
    public Guid? RecordGuid { get; set; } = null;
    public Guid? ContinueAfter { get; set; } = null;
    public DateTime CasePartiesLastUpdated { get; set; }

    public ExecuteCasePartyTaskArgs() { }

    /// <summary>
    /// Copies only TaskId, AdditionalInfo and DisallowEditingCase from args.
    /// </summary>
    public ExecuteCasePartyTaskArgs(ExecuteTaskArgs args) {
        this.TaskId = args.TaskId;
        this.AdditionalInfo = args.AdditionalInfo;
        this.DisallowEditingCase = args.DisallowEditingCase;
    }
}
