/*
 * Presents the dossier a script runs on as a set of named members. The private constructor turns
 * each editable dossier property into a script value. Some values are read at once from the
 * F2Dossier or the ScriptDossier, and others are wrapped in functions over the ScriptDossier's
 * values. A table maps each member name to a getter and an optional setter, which AccessMember and
 * AssignMember resolve. Script assignments and Add or Clear calls change only these script values.
 * PostMergeAndPermanentlyLockDocuments() changes only the _postMergeAndPermanentlyLockDocuments
 * flag. OfScriptDossier is the way in and maps a null ScriptDossier to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Values;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    /// <summary>
    /// Script view of the dossier a script runs on ("dossier"). Reads come from the dossier; what a
    /// script sets or adds is kept as script values, which F2ScriptDossierResult hands on to be
    /// written back.
    /// </summary>
    public class F2ScriptDossier : IValueMemberAccess, IValueMemberAssign
    {
        /// <summary>
        /// The empty dossier: it has no id, and only Id and Empty() can be read from it.
        /// </summary>
        public static F2ScriptDossier DefaultValue { get; } = new F2ScriptDossier();

        /// <summary>
        /// The explicit implementations below give this same type object for each interface's Type.
        /// </summary>
        public F2ScriptDossierType Type { get; }
        ExpressionType IValue.Type => Type;
        ITypeMemberAccess IValueMemberAccess.Type => Type;
        ITypeMemberAssign IValueMemberAssign.Type => Type;

        public ScriptDossier ScriptDossier { get; }
        /// <summary>
        /// The null check covers only ScriptDossier, so DefaultValue's Id is null, while a
        /// ScriptDossier with a null F2Dossier would throw here.
        /// </summary>
        public long? Id => ScriptDossier?.F2Dossier.NodeId;

        public IScriptValue<string> Title { get; }
        public IScriptValue<DateTime?> Deadline { get; }
        public IScriptValue<DateTime?> LetterDate { get; }
        public IScriptValue<DateTime?> ReceivedDate { get; }
        public IScriptValue<DateTime?> SentDate { get; }
        public IScriptValue<DateTime?> ReminderDate { get; }
        public IScriptValue<string> Status { get; }
        public IScriptValue<bool> Archived { get; }
        public IScriptValue<string> CprNumber { get; }
        public IScriptValue<string> DocumentType { get; }
        public IScriptValue<string> AccessLevel { get; }
        public IScriptValue<string> PreviousCaseNumber { get; }
        public IScriptValue<IEnumReferenceResult> ExternalAccess { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> Responsible { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> Sender { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> Receivers { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> CcReceivers { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> BccReceivers { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> SupplementaryCaseWorkers { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> SupplementaryUnits { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> InvolvedParties { get; }
        public IScriptValueList<F2ScriptPartyGroup, IPartyGroupReferenceResult> AccessRestrictions { get; }
        public IScriptValue<bool> InheritAccessRestrictions { get; }
        public IScriptValue<string> Text { get; }
        public IScriptValue<string> Navigation { get; }
        public IScriptValue<IEnumReferenceResult> ProcessStep { get; }
        public IScriptValueList<IEnumResult, IEnumReferenceResult> Keywords { get; }

        /// <summary>
        /// Set by the script's PostMergeAndPermanentlyLockDocuments(): the dossier's documents are
        /// merged once more and locked for good when the result is written back.
        /// </summary>
        internal bool _postMergeAndPermanentlyLockDocuments;

        /// <summary>
        /// Name-to-accessor table behind AccessMember and AssignMember; members built with
        /// Member.Get have no setter and are read-only to scripts.
        /// </summary>
        private IReadOnlyDictionary<string, Member> Members { get; }

        /// <summary>
        /// Used only for DefaultValue. The type has no type environment, and only Id and Empty
        /// exist, so Empty() returns true and any other member name throws
        /// InvalidOperationException.
        /// </summary>
        private F2ScriptDossier()
        {
            Type = ExtendableTypeFactory.Value.Dossier(null);
            Members = new Dictionary<string, Member>
            {
                ["Id"] = Member.Get(() => Id),
                ["Empty"] = Member.Get(() => new F2ScriptMethod(ExtendableTypeFactory.Value.Empty(), args => Id == null)),
            };
        }

        /// <summary>
        /// Private, so callers go through OfScriptDossier, which returns null rather than passing a
        /// null dossier in here, where d.F2Dossier would throw.
        /// </summary>
        private F2ScriptDossier(ScriptDossier d, F2ScriptTypeEnvironment typeEnvironment)
        {
            ScriptDossier = d;
            Type = ExtendableTypeFactory.Value.Dossier(typeEnvironment);
            var f2Dossier = d.F2Dossier;

            // Strict values are taken now, most from the F2Dossier. Status, Archived, DocumentType
            // and AccessLevel come from the ScriptDossier itself.
            Title = ScriptValue.Strict(f2Dossier.Title);
            Deadline = ScriptValue.Strict(f2Dossier.DeadLine);
            LetterDate = ScriptValue.Strict(f2Dossier.DossierDate);
            ReceivedDate = ScriptValue.Strict(f2Dossier.MailReceivedDate);
            SentDate = ScriptValue.Strict(f2Dossier.MailSendDate);
            ReminderDate = ScriptValue.Strict(f2Dossier.RemindDate);
            Status = ScriptValue.Strict(d.Status);
            Archived = ScriptValue.Strict(d.Archived);
            CprNumber = ScriptValue.Strict(f2Dossier.CprNumber);
            DocumentType = ScriptValue.Strict(d.DocumentType);
            AccessLevel = ScriptValue.Strict(d.AccessLevel);
            PreviousCaseNumber = ScriptValue.Strict(f2Dossier.PreviousCaseNumber);
            // The Value of ExternalAccess is read inside the function, not here.
            ExternalAccess = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfEnumTypeItem(d.ExternalAccess.Value));
            // Responsible and Sender become a list of one entry, or null when unset. PartyList
            // turns that null into an empty list, so the Responsible and Sender members return
            // null through FirstOrDefault.
            Responsible = PartyList(() => d.Responsible.Value == null ? null : new[] { d.Responsible.Value });
            Sender = PartyList(() => d.Sender.Value == null ? null : new[] { d.Sender.Value });
            Receivers = PartyList(() => d.Receivers.Value);
            CcReceivers = PartyList(() => d.CcReceivers.Value);
            BccReceivers = PartyList(() => d.BccReceivers.Value);
            SupplementaryCaseWorkers = PartyList(() => d.SupplementaryCaseWorkers.Value);
            SupplementaryUnits = PartyList(() => d.SupplementaryUnits.Value);
            InvolvedParties = PartyList(() => d.InvolvedParties.Value);
            // The function yields null when the dossier has no access restrictions; the
            // AccessRestrictions member falls back to an empty array for that case.
            AccessRestrictions = ScriptValueList.Lazy<F2ScriptPartyGroup, IPartyGroupReferenceResult>(() => d.AccessRestrictions.Value?.Select(F2ScriptPartyGroup.OfEsdhParty).ToList());
            InheritAccessRestrictions = ScriptValue.Strict(f2Dossier.AccessInherit);
            // Text and Navigation are handed to ScriptValue.Lazy as they are, without a wrapping
            // lambda.
            Text = ScriptValue.Lazy(d.Text);
            Navigation = ScriptValue.Lazy(d.Navigation);
            ProcessStep = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfEnumTypeItem(d.ProcessStep.Value));
            // With no keywords the function yields null; the Keywords member falls back to an
            // empty array.
            Keywords = ScriptValueList.Lazy<IEnumResult, IEnumReferenceResult>(() => d.Keywords.Value?.Select(F2ScriptEnum.OfKeyWordEnumTypeItem).ToList());

            // Settable members use Get, which reads and writes the script value's New. The script
            // member "Type" maps to DocumentType, not to the dossier's script type. MatterNumber,
            // VersionNumber, CreatedDate, ModifiedDate and Documents are read-only and come
            // straight from the dossier. Documents treats a null document list as empty and turns
            // each document into a reference. Party lists and Keywords return their Orig side and
            // change only through the Add and Clear methods. SetResponsible and SetSender clear
            // before they add, so they keep at most one party.
            Members = new Dictionary<string, Member>
            {
                ["Id"] = Member.Get(() => Id),
                ["Title"] = Get(Title),
                ["Deadline"] = Get(Deadline),
                ["LetterDate"] = Get(LetterDate),
                ["ReceivedDate"] = Get(ReceivedDate),
                ["SentDate"] = Get(SentDate),
                ["ReminderDate"] = Get(ReminderDate),
                ["Status"] = Get(Status),
                ["Archived"] = Get(Archived),
                ["CprNumber"] = Get(CprNumber),
                ["Type"] = Get(DocumentType),
                ["AccessLevel"] = Get(AccessLevel),
                ["PreviousCaseNumber"] = Get(PreviousCaseNumber),
                ["ExternalAccess"] = Get(ExternalAccess),
                ["Responsible"] = Member.Get(() => Responsible.Orig?.FirstOrDefault()),
                ["Sender"] = Member.Get(() => Sender.Orig?.FirstOrDefault()),
                ["Receivers"] = Member.Get(() => Receivers.Orig.ToList<object>()),
                ["CcReceivers"] = Member.Get(() => CcReceivers.Orig.ToList<object>()),
                ["BccReceivers"] = Member.Get(() => BccReceivers.Orig.ToList<object>()),
                ["SupplementaryCaseWorkers"] = Member.Get(() => SupplementaryCaseWorkers.Orig.ToList<object>()),
                ["SupplementaryUnits"] = Member.Get(() => SupplementaryUnits.Orig.ToList<object>()),
                ["InvolvedParties"] = Member.Get(() => InvolvedParties.Orig.ToList<object>()),
                ["AccessRestrictions"] = Member.Get(() => (AccessRestrictions.Orig ?? new F2ScriptPartyGroup[0]).ToList<object>()),
                ["InheritAccessRestrictions"] = Get(InheritAccessRestrictions),
                ["MatterNumber"] = Member.Get(() => (long?)f2Dossier.F2DossierNumber),
                ["VersionNumber"] = Member.Get(() => (long?)f2Dossier.VersionNumber),
                ["CreatedDate"] = Member.Get(() => f2Dossier.ListDate),
                ["ModifiedDate"] = Member.Get(() => f2Dossier.LastModified),
                ["Text"] = Get(Text),
                ["Navigation"] = Get(Navigation),
                ["ProcessStep"] = Get(ProcessStep),
                ["Documents"] = Member.Get(() => (d.DossierDocuments.Value ?? new PrivaVia.Product.F2.Common.Document[0]).Select(F2ScriptDocumentReference.OfDocument).ToList<object>()),
                ["Keywords"] = Member.Get(() => (Keywords.Orig ?? new IEnumResult[0]).ToList<object>()),
                ["SetResponsible"] = Member.Get(() => F2ScriptMethod.OfParty(Type.SetResponsible, F2ScriptDossierType.SetResponsible_PartyReference, F2ScriptDossierType.SetResponsible_Party,
                    r => { Responsible.Clear(); Responsible.Add(r); })),
                ["ClearResponsible"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearResponsible, args => Responsible.Clear())),
                ["SetSender"] = Member.Get(() => F2ScriptMethod.OfParty(Type.SetSender, F2ScriptDossierType.SetSender_PartyReference, F2ScriptDossierType.SetSender_Party,
                    r => { Sender.Clear(); Sender.Add(r); })),
                ["ClearSender"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearSender, args => Sender.Clear())),
                ["AddReceiver"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddReceiver, F2ScriptDossierType.AddReceiver_PartyReference, F2ScriptDossierType.AddReceiver_Party, Receivers.Add)),
                ["ClearReceivers"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearReceivers, args => Receivers.Clear())),
                ["AddCcReceiver"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddCcReceiver, F2ScriptDossierType.AddCcReceiver_PartyReference, F2ScriptDossierType.AddCcReceiver_Party, CcReceivers.Add)),
                ["ClearCcReceivers"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearCcReceivers, args => CcReceivers.Clear())),
                ["AddBccReceiver"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddBccReceiver, F2ScriptDossierType.AddBccReceiver_PartyReference, F2ScriptDossierType.AddBccReceiver_Party, BccReceivers.Add)),
                ["ClearBccReceivers"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearBccReceivers, args => BccReceivers.Clear())),
                ["AddSupplementaryCaseWorker"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddSupplementaryCaseWorker, F2ScriptDossierType.AddSupplementaryCaseWorker_PartyReference,
                    F2ScriptDossierType.AddSupplementaryCaseWorker_Party, SupplementaryCaseWorkers.Add)),
                ["ClearSupplementaryCaseWorkers"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearSupplementaryCaseWorkers, args => SupplementaryCaseWorkers.Clear())),
                ["AddSupplementaryUnit"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddSupplementaryUnit, F2ScriptDossierType.AddSupplementaryUnit_PartyReference,
                    F2ScriptDossierType.AddSupplementaryUnit_Party, SupplementaryUnits.Add)),
                ["ClearSupplementaryUnits"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearSupplementaryUnits, args => SupplementaryUnits.Clear())),
                ["AddInvolvedParty"] = Member.Get(() => new StandardInvokableGroup(Type.AddInvolvedParty,
                    F2ScriptMethod.Void(F2ScriptDossierType.AddInvolvedParty_PartyReference, args => InvolvedParties.Add((F2ScriptPartyReference)args[0])),
                    F2ScriptMethod.Void(F2ScriptDossierType.AddInvolvedParty_PartyReference_Enum, args => InvolvedParties.Add(F2ScriptMethod.WithPartyType((F2ScriptPartyReference)args[0], args[1]))),
                    F2ScriptMethod.Void(F2ScriptDossierType.AddInvolvedParty_Party, args => InvolvedParties.Add(F2ScriptPartyReference.OfParty((F2ScriptParty)args[0]))),
                    F2ScriptMethod.Void(F2ScriptDossierType.AddInvolvedParty_Party_Enum, args => InvolvedParties.Add(F2ScriptMethod.WithPartyType(F2ScriptPartyReference.OfParty((F2ScriptParty)args[0]), args[1]))))),
                ["ClearInvolvedParties"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearInvolvedParties, args => InvolvedParties.Clear())),
                ["AddAccessRestriction"] = Member.Get(() => new StandardInvokableGroup(Type.AddAccessRestriction,
                    F2ScriptMethod.Void(F2ScriptDossierType.AddAccessRestriction_PartyGroupReference, args => AccessRestrictions.Add((F2ScriptPartyGroupReference)args[0])),
                    F2ScriptMethod.Void(F2ScriptDossierType.AddAccessRestriction_Party, args => AccessRestrictions.Add(F2ScriptPartyGroupReference.OfParty((F2ScriptParty)args[0]))))),
                ["ClearAccessRestrictions"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearAccessRestrictions, args => AccessRestrictions.Clear())),
                ["AddKeyword"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.AddKeyword, args => Keywords.Add((IEnumReferenceResult)args[0]))),
                ["ClearKeywords"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.ClearKeywords, args => Keywords.Clear())),
                ["PostMergeAndPermanentlyLockDocuments"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptDossierType.PostMergeAndPermanentlyLockDocuments,
                    args => _postMergeAndPermanentlyLockDocuments = true)),
                ["Empty"] = Member.Get(() => new F2ScriptMethod(ExtendableTypeFactory.Value.Empty(), args => Id == null)),
            };
        }

        /// <summary>
        /// A null dossier gives a null result, not DefaultValue.
        /// </summary>
        public static F2ScriptDossier OfScriptDossier(ScriptDossier d, F2ScriptTypeEnvironment typeEnvironment)
            => d == null ? null : new F2ScriptDossier(d, typeEnvironment);

        /// <summary>
        /// Returns the getter's current result. An unknown name throws InvalidOperationException
        /// with the name as its message.
        /// </summary>
        public object AccessMember(string member)
        {
            if (!Members.TryGetValue(member, out var m))
                throw new InvalidOperationException(member);
            return m.Getter();
        }

        /// <summary>
        /// Names that are unknown or read-only, such as Id, Documents or MatterNumber, throw
        /// InvalidOperationException. Otherwise the value goes to the member's setter.
        /// </summary>
        public void AssignMember(string member, object value)
        {
            if (!Members.TryGetValue(member, out var m) || m.Setter == null)
                throw new InvalidOperationException(member);
            m.Setter(value);
        }

        /// <summary>
        /// Builds a settable member over the value's New. The cast to T throws InvalidCastException
        /// when a script assigns a value of another type.
        /// </summary>
        private static Member Get<T>(IScriptValue<T> value) => Member.GetSet(() => value.New, v => value.New = (T)v);

        /// <summary>
        /// Conversion runs inside the list's function. A null party sequence becomes an empty list,
        /// so none of the party lists has a null Orig.
        /// </summary>
        private static IScriptValueList<F2ScriptParty, IPartyReferenceResult> PartyList(Func<IEnumerable<ScriptParty>> parties)
            => ScriptValueList.Lazy<F2ScriptParty, IPartyReferenceResult>(() => parties()?.Select(F2ScriptParty.OfScriptParty).ToList() ?? new List<F2ScriptParty>());
    }
}
