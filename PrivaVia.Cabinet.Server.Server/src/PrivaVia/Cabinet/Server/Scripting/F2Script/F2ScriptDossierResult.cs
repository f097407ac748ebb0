/*
 * Presents an F2ScriptDossier to callers as an IDossierResult. Each interface member is
 * implemented explicitly and forwards to the matching script value on the wrapped dossier, read on
 * every access. The one plain bool is PostMergeAndPermanentlyLockDocuments, which is copied from a
 * field rather than from a script value. Extension data is reported as empty, and the deprecated
 * supplementary-units member is served from the dossier's SupplementaryUnits list.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Values;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script
{
    public class F2ScriptDossierResult : IDossierResult
    {
        /// <summary>
        /// The wrapped dossier; every interface member reads from it, and nothing is cached here.
        /// </summary>
        public PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptDossier Dossier { get; }

        public F2ScriptDossierResult(PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptDossier dossier)
        {
            this.Dossier = dossier;
        }

        IScriptValueResult<string> IDossierResult.Title => Dossier.Title;
        IScriptValueResult<DateTime?> IDossierResult.Deadline => Dossier.Deadline;
        IScriptValueResult<DateTime?> IDossierResult.LetterDate => Dossier.LetterDate;
        IScriptValueResult<DateTime?> IDossierResult.ReceivedDate => Dossier.ReceivedDate;
        IScriptValueResult<DateTime?> IDossierResult.SentDate => Dossier.SentDate;
        IScriptValueResult<DateTime?> IDossierResult.ReminderDate => Dossier.ReminderDate;
        IScriptValueResult<string> IDossierResult.Status => Dossier.Status;
        IScriptValueResult<bool> IDossierResult.Archived => Dossier.Archived;
        IScriptValueResult<string> IDossierResult.CprNumber => Dossier.CprNumber;
        IScriptValueResult<string> IDossierResult.DocumentType => Dossier.DocumentType;
        IScriptValueResult<string> IDossierResult.AccessLevel => Dossier.AccessLevel;
        IScriptValueResult<string> IDossierResult.PreviousCaseNumber => Dossier.PreviousCaseNumber;
        IScriptValueResult<IEnumReferenceResult> IDossierResult.ExternalAccess => Dossier.ExternalAccess;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.Responsible => Dossier.Responsible;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.Sender => Dossier.Sender;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.Receivers => Dossier.Receivers;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.CcReceivers => Dossier.CcReceivers;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.BccReceivers => Dossier.BccReceivers;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.SupplementaryCaseWorkers => Dossier.SupplementaryCaseWorkers;
        /// <summary>
        /// The interface's deprecated name maps onto the dossier's SupplementaryUnits value, so
        /// scripts using the old member still see current data.
        /// </summary>
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.DEPRECATEDSupplementaryUnits => Dossier.SupplementaryUnits;
        IScriptValueListResult<IPartyReferenceResult> IDossierResult.InvolvedParties => Dossier.InvolvedParties;
        IScriptValueListResult<IPartyGroupReferenceResult> IDossierResult.AccessRestrictions => Dossier.AccessRestrictions;
        IScriptValueResult<bool> IDossierResult.InheritAccessRestrictions => Dossier.InheritAccessRestrictions;
        IScriptValueResult<string> IDossierResult.Text => Dossier.Text;
        /// <summary>
        /// A new empty Hashtable is built on each read, so entries added by a caller are not kept
        /// between reads.
        /// </summary>
        Hashtable IDossierResult.ExtensionData => new Hashtable();

        /// <summary>
        /// Always true, which matches the empty table that ExtensionData returns.
        /// </summary>
        bool IDossierResult.WasInitializedWithEmptyExtensionData
        {
            get => true;
        }
        IScriptValueResult<string> IDossierResult.Navigation => Dossier.Navigation;
        IScriptValueResult<IEnumReferenceResult> IDossierResult.ProcessStep => Dossier.ProcessStep;
        IScriptValueListResult<IEnumReferenceResult> IDossierResult.Keywords => Dossier.Keywords;
        /// <summary>
        /// Read straight from the dossier's field as a plain bool, with no dirty tracking, unlike
        /// the script values above.
        /// </summary>
        bool IDossierResult.PostMergeAndPermanentlyLockDocuments => Dossier._postMergeAndPermanentlyLockDocuments;
    }
}
