/*
 * Read-only view of a dossier exposed to scripts, built like the case view. Each wrapped member
 * pairs an original value with a new value and a dirty flag. Sender, Receivers, CcReceivers and
 * BccReceivers are all party lists, so they can hold several entries.
 */
using System;

namespace PrivaVia.F2.Scripting.Interface
{
    public interface IDossierResult
    {
        Values.IScriptValueResult<string> Title { get; }
        /// <summary>
        /// Dates use DateTime?, so Orig and New may each be null independently.
        /// </summary>
        Values.IScriptValueResult<DateTime?> Deadline { get; }
        Values.IScriptValueResult<DateTime?> LetterDate { get; }
        Values.IScriptValueResult<DateTime?> ReceivedDate { get; }
        Values.IScriptValueResult<DateTime?> SentDate { get; }
        Values.IScriptValueResult<DateTime?> ReminderDate { get; }
        Values.IScriptValueResult<string> Status { get; }
        Values.IScriptValueResult<Boolean> Archived { get; }
        Values.IScriptValueResult<string> CprNumber { get; }
        Values.IScriptValueResult<string> DocumentType { get; }
        Values.IScriptValueResult<string> AccessLevel { get; }
        Values.IScriptValueResult<string> PreviousCaseNumber { get; }
        Values.IScriptValueResult<IEnumReferenceResult> ExternalAccess { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> Responsible { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> Sender { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> Receivers { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> CcReceivers { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> BccReceivers { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> SupplementaryCaseWorkers { get; }
        /// <summary>
        /// Same element type and shape as the other party lists above.
        /// </summary>
        Values.IScriptValueListResult<IPartyReferenceResult> DEPRECATEDSupplementaryUnits { get; }
        Values.IScriptValueListResult<IPartyReferenceResult> InvolvedParties { get; }
        /// <summary>
        /// Restrictions reference party groups rather than single parties, unlike the lists above.
        /// </summary>
        Values.IScriptValueListResult<IPartyGroupReferenceResult> AccessRestrictions { get; }
        Values.IScriptValueResult<Boolean> InheritAccessRestrictions { get; }
        Values.IScriptValueResult<string> Text { get; }
        Values.IScriptValueResult<string> Navigation { get; }
        Values.IScriptValueResult<IEnumReferenceResult> ProcessStep { get; }
        Values.IScriptValueListResult<IEnumReferenceResult> Keywords { get; }
        /// <summary>
        /// A plain flag rather than a script value, so it has no original value and no dirty state.
        /// </summary>
        bool PostMergeAndPermanentlyLockDocuments { get; }
        /// <summary>
        /// A non-generic Hashtable, so its keys and values are untyped and readers must cast them.
        /// </summary>
        System.Collections.Hashtable ExtensionData { get; }
        bool WasInitializedWithEmptyExtensionData { get; }
    }
}
