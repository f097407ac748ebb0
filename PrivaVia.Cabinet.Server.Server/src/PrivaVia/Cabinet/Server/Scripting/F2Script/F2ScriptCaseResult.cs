/*
 * Presents an F2ScriptCase to callers as an ICaseResult. Each interface member is implemented
 * explicitly, and most of them hand back the wrapped case's script value unchanged.
 * ProcessInstruction is the exception: it reduces the process-instruction list to a single enum
 * reference and marks it dirty only when the list itself was edited. Extension data is reported as
 * empty and field data as not needing runtime type checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Values;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script
{
    public class F2ScriptCaseResult : ICaseResult
    {
        /// <summary>
        /// The wrapped case that every interface member reads from on each access.
        /// </summary>
        public PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptCase Case { get; }

        public F2ScriptCaseResult(PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptCase c)
        {
            this.Case = c;
        }

        long ICaseResult.Id => Case.Id.Value;
        IScriptValueResult<string> ICaseResult.Title => Case.Title;
        IScriptValueResult<DateTime?> ICaseResult.Deadline => Case.Deadline;
        IScriptValueResult<string> ICaseResult.CprNumber => Case.CprNumber;
        IScriptValueResult<string> ICaseResult.ExternalId => Case.ExternalId;
        IScriptValueResult<bool> ICaseResult.Closed => Case.Closed;
        IScriptValueResult<IEnumReferenceResult> ICaseResult.JournalPlan => Case.JournalPlan;

        IScriptValueResult<IEnumReferenceResult> ICaseResult.ProcessInstruction
        {
            get
            {
                // When the list was edited, its new items are reduced to one value by
                // SingleOrDefaultIfMultipleOrEmpty and returned as a changed value.
                if (Case.ProcessInstructions is { IsDirty: true })
                {
                    return ScriptValue.Dirty(Case.ProcessInstructions.New.SingleOrDefaultIfMultipleOrEmpty());
                }

                // Not dirty: the unchanged original is handed on, but not as an edit to write back.
                return ScriptValue.Dirty((F2ScriptEnum)Case.ProcessInstructions.Orig.SingleOrDefaultIfMultipleOrEmpty(), isDirty: false);
            }
        }

        IScriptValueListWithTypedOrigResult<IEnumResult, IEnumReferenceResult> ICaseResult.ProcessInstructions
        {
            get => Case.ProcessInstructions;
        }
        IScriptValueResult<IEnumReferenceResult> ICaseResult.DeletionAction => Case.DeletionAction;
        IScriptValueListResult<IEnumReferenceResult> ICaseResult.Keywords => Case.Keywords;
        IScriptValueResult<IEnumReferenceResult> ICaseResult.ExternalAccess => Case.ExternalAccess;
        IScriptValueResult<string> ICaseResult.PreviousCaseNumber => Case.PreviousCaseNumber;
        IScriptValueResult<IEnumReferenceResult> ICaseResult.ProgressCode => Case.ProgressCode;

        /// <summary>
        /// Tells the caller to skip runtime type checks on the field data handed over from this
        /// case.
        /// </summary>
        bool ICaseResult.RuntimeTypeCheckFieldData => false;

        /// <summary>
        /// Only the fields recorded as modified in the case's FieldData value are exposed, not the
        /// whole field set.
        /// </summary>
        IReadOnlyDictionary<object, object> ICaseResult.ModifiedFieldData => Case.FieldData.Value.ModifiedFields;

        /// <summary>
        /// A new empty Hashtable is built on every read, so anything a caller stores in it is not
        /// kept.
        /// </summary>
        Hashtable ICaseResult.ExtensionData => new Hashtable();

        /// <summary>
        /// Fixed to true, which matches the empty table returned by ExtensionData.
        /// </summary>
        bool ICaseResult.WasInitializedWithEmptyExtensionData
        {
            get => true;
        }
        IScriptValueListResult<IPartyReferenceResult> ICaseResult.Responsible => Case.Responsible;
        IScriptValueListResult<IPartyReferenceResult> ICaseResult.SupplementaryCaseWorkers => Case.SupplementaryCaseWorkers;
        IScriptValueListResult<IPartyReferenceResult> ICaseResult.InvolvedParties => Case.InvolvedParties;
        IScriptValueListResult<IPartyGroupReferenceResult> ICaseResult.AccessRestrictions => Case.AccessRestrictions;
        IScriptValueResult<string> ICaseResult.Navigation => Case.Navigation;
    }
}
