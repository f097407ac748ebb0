/*
 * Read-only view of a case as exposed to scripts. Most members are script value results, so each
 * one carries an original value, a new value and a dirty flag. Comparing Orig with New, or
 * checking IsDirty, shows what a script changed. Enum-like fields refer to entries by
 * IEnumReferenceResult code, and people by IPartyReferenceResult.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Scripting.Interface
{
    public interface ICaseResult
    {
        /// <summary>
        /// A plain value rather than a script value, so it has no original/new pair and no dirty
        /// flag.
        /// </summary>
        long Id { get; }
        Values.IScriptValueResult<string> Title { get; }
        Values.IScriptValueResult<DateTime?> Deadline { get; }
        Values.IScriptValueResult<string> CprNumber { get; }
        Values.IScriptValueResult<string> ExternalId { get; }
        Values.IScriptValueResult<Boolean> Closed { get; }
        Values.IScriptValueResult<IEnumReferenceResult> JournalPlan { get; }
        Values.IScriptValueResult<IEnumReferenceResult> ProcessInstruction { get; }
        /// <summary>
        /// Unlike Keywords, the original items are typed as full IEnumResult entries, while new
        /// items are only code references.
        /// </summary>
        Values.IScriptValueListWithTypedOrigResult<IEnumResult, IEnumReferenceResult> ProcessInstructions { get; }
        Values.IScriptValueResult<IEnumReferenceResult> DeletionAction { get; }
        Values.IScriptValueListResult<IEnumReferenceResult> Keywords { get; }
        Values.IScriptValueResult<IEnumReferenceResult> ExternalAccess { get; }
        Values.IScriptValueResult<string> PreviousCaseNumber { get; }
        Values.IScriptValueResult<IEnumReferenceResult> ProgressCode { get; }
        bool RuntimeTypeCheckFieldData { get; }
        IReadOnlyDictionary<object, object> ModifiedFieldData { get; }
        System.Collections.Hashtable ExtensionData { get; }
        bool WasInitializedWithEmptyExtensionData { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> Responsible { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> SupplementaryCaseWorkers { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> InvolvedParties { get; }
        Values.IScriptValueListResult<IPartyGroupReferenceResult> AccessRestrictions { get; }
        Values.IScriptValueResult<string> Navigation { get; }
    }
}
