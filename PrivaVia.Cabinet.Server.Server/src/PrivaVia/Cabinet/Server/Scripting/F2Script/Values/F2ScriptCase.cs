/*
 * Presents a case to scripts as a set of named members. The constructor captures each editable
 * property of the case in a script value and builds a table that maps each member name to a getter
 * and, for settable members, a setter. A script value is either read from the case at once or
 * wrapped around a function over the ScriptCase. AccessMember and AssignMember resolve names
 * through that table. Script assignments and methods such as AddKeyword or Close change these
 * script values, not the case object. DefaultValue stands for a case variable that names no case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Values;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Values;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    /// <summary>
    /// Script view of a case ("f2case" and the imported cases). Reads come from the case; what a
    /// script sets or adds is kept as script values, which F2ScriptCaseResult hands on to be
    /// written back.
    /// </summary>
    public class F2ScriptCase : IValueMemberAccess, IValueMemberAssign
    {
        /// <summary>
        /// The empty case: the value of a case variable that names no case. It has no id, and only
        /// Id and Empty() can be read from it.
        /// </summary>
        public static F2ScriptCase DefaultValue { get; } = new F2ScriptCase();

        /// <summary>
        /// The explicit interface implementations below return this same type object for each
        /// interface's Type.
        /// </summary>
        public F2ScriptCaseType Type { get; }
        ExpressionType IValue.Type => Type;
        ITypeMemberAccess IValueMemberAccess.Type => Type;
        ITypeMemberAssign IValueMemberAssign.Type => Type;

        public ScriptCase ScriptCase { get; }
        public F2ScriptEnvironment F2ScriptEnvironment { get; }
        /// <summary>
        /// These three go through ScriptCase with a null check, so on DefaultValue they give null,
        /// false and false.
        /// </summary>
        public long? Id => ScriptCase?.NodeId;
        public bool IsWritable => ScriptCase?.IsWritable ?? false;
        public bool IsImported => ScriptCase?.IsImported ?? false;

        public IScriptValue<string> Title { get; }
        public IScriptValue<DateTime?> Deadline { get; }
        public IScriptValue<string> CprNumber { get; }
        public IScriptValue<string> ExternalId { get; }
        public IScriptValue<bool> Closed { get; }
        public IScriptValue<IEnumReferenceResult> JournalPlan { get; }
        public IScriptValueList<IEnumResult, IEnumReferenceResult> ProcessInstructions { get; }
        public IScriptValue<IEnumReferenceResult> DeletionAction { get; }
        public IScriptValueList<IEnumResult, IEnumReferenceResult> Keywords { get; }
        public IScriptValue<IEnumReferenceResult> ExternalAccess { get; }
        public IScriptValue<string> PreviousCaseNumber { get; }
        public IScriptValue<IEnumReferenceResult> ProgressCode { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> Responsible { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> SupplementaryCaseWorkers { get; }
        public IScriptValueList<F2ScriptParty, IPartyReferenceResult> InvolvedParties { get; }
        public IScriptValueList<F2ScriptPartyGroup, IPartyGroupReferenceResult> AccessRestrictions { get; }
        public IScriptValue<string> Navigation { get; }

        /// <summary>
        /// Created on first access of Value; F2ScriptFieldData receives this case together with its
        /// writable and imported flags.
        /// </summary>
        public Lazy<F2ScriptFieldData> FieldData { get; }
        public Lazy<F2ScriptVariables> Variables { get; }
        public Lazy<IIdentifierDeclarations> TransformedIdentifierDeclarations => Type.TransformedIdentifiers;

        /// <summary>
        /// The case's fields and variables (within its record scope, if it has one), converted once
        /// to script values, so a list keeps the changes a script makes to it.
        /// </summary>
        public Lazy<IReadOnlyDictionary<string, object>> TransformedCalculationEnvironment { get; }

        /// <summary>
        /// Name-to-accessor table behind AccessMember and AssignMember; a member built with
        /// Member.Get has no setter and is read-only to scripts.
        /// </summary>
        private IReadOnlyDictionary<string, Member> Members { get; }

        /// <summary>
        /// Used only for DefaultValue: there is no ScriptCase, and the type is made with no type
        /// environment and both flags false. The table holds just Id and Empty, so any other member
        /// name throws in AccessMember, and Empty() returns true because Id is null.
        /// </summary>
        private F2ScriptCase()
        {
            Type = ExtendableTypeFactory.Value.Case(null, false, false);
            Members = new Dictionary<string, Member>
            {
                ["Id"] = Member.Get(() => Id),
                ["Empty"] = Member.Get(() => new F2ScriptMethod(ExtendableTypeFactory.Value.Empty(), args => Id == null)),
            };
        }

        /// <summary>
        /// The type is built from the environment's type environment and the case's writable and
        /// imported flags. F2Case is kept in a local so the Strict values and the read-only members
        /// below can read it.
        /// </summary>
        public F2ScriptCase(ScriptCase c, F2ScriptEnvironment env)
        {
            ScriptCase = c;
            F2ScriptEnvironment = env;
            Type = ExtendableTypeFactory.Value.Case(env.TypeEnvironment, c.IsWritable, c.IsImported);
            var f2Case = c.F2Case;

            // Strict values take the F2Case's current value now. The Lazy ones further down wrap a
            // function over the ScriptCase rather than a value read here.
            Title = ScriptValue.Strict(f2Case.Title);
            Deadline = ScriptValue.Strict(f2Case.Deadline);
            CprNumber = ScriptValue.Strict(f2Case.CprCvrNumber);
            ExternalId = ScriptValue.Strict(f2Case.ExternalId);
            Closed = ScriptValue.Lazy(() => c.Closed);
            JournalPlan = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfEnumTypeItem(c.JournalPlan));
            ProcessInstructions = ScriptValueList.Lazy<IEnumResult, IEnumReferenceResult>(() => c.ProcessInstructions.Select(F2ScriptEnum.OfEnumTypeItem).ToList());
            DeletionAction = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfEnumTypeItem(c.DeletionAction));
            Keywords = ScriptValueList.Lazy<IEnumResult, IEnumReferenceResult>(() => c.Keywords.Select(F2ScriptEnum.OfKeyWordEnumTypeItem).ToList());
            ExternalAccess = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfEnumTypeItem(c.ExternalAccess));
            PreviousCaseNumber = ScriptValue.Strict(f2Case.PreviousCaseNumber);
            ProgressCode = ScriptValue.Lazy(() => (IEnumReferenceResult)F2ScriptEnum.OfProgressCode(f2Case.ProgressCode));
            // The single responsible party becomes a list of zero or one entries so it can use the
            // party list type; SetResponsible keeps it at one entry by clearing before it adds.
            Responsible = ScriptValueList.Lazy<F2ScriptParty, IPartyReferenceResult>(() => PartiesOf(c.Responsible == null ? new ScriptParty[0] : new[] { c.Responsible }));
            SupplementaryCaseWorkers = ScriptValueList.Lazy<F2ScriptParty, IPartyReferenceResult>(() => PartiesOf(c.SupplementaryCaseWorkers));
            InvolvedParties = ScriptValueList.Lazy<F2ScriptParty, IPartyReferenceResult>(() => PartiesOf(c.InvolvedParties));
            // The function yields null when the case's AccessRestrictions is null, which is why
            // the AccessRestrictions member falls back to an empty array.
            AccessRestrictions = ScriptValueList.Lazy<F2ScriptPartyGroup, IPartyGroupReferenceResult>(() => c.AccessRestrictions?.Select(F2ScriptPartyGroup.OfEsdhParty).ToList());
            Navigation = ScriptValue.Lazy(c.Navigation);

            // The calculation environment is converted by TransformCalculationEnvironment only on
            // the first access of Value, and later reads get that same dictionary, so changes a
            // script makes to a list in it are kept.
            FieldData = new Lazy<F2ScriptFieldData>(() => new F2ScriptFieldData(this, c.IsWritable, c.IsImported));
            Variables = new Lazy<F2ScriptVariables>(() => new F2ScriptVariables(this));
            TransformedCalculationEnvironment = new Lazy<IReadOnlyDictionary<string, object>>(() => TransformCalculationEnvironment(c, env));

            // Settable members read and write the New side of their script value, so a script
            // reads back its own assignment: setting Title to "A" and then reading Title gives
            // "A". Setters cast the assigned object, so a value of the wrong type throws
            // InvalidCastException. List members return their Orig side and change only through
            // the Add and Clear methods. AddInvolvedParty groups four overloads that take a party
            // reference or a party, each with or without a party type enum; a party is first
            // turned into a reference with OfParty.
            Members = new Dictionary<string, Member>
            {
                ["Id"] = Member.Get(() => Id),
                ["CaseNumber"] = Member.Get(() => f2Case.F2CaseNumber),
                ["Title"] = Member.GetSet(() => Title.New, v => Title.New = (string)v),
                ["Deadline"] = Member.GetSet(() => Deadline.New, v => Deadline.New = (DateTime?)v),
                ["CreatedDate"] = Member.Get(() => f2Case.CreatedDate),
                ["ModifiedDate"] = Member.Get(() => f2Case.LastUpdated),
                ["CprNumber"] = Member.GetSet(() => CprNumber.New, v => CprNumber.New = (string)v),
                ["ExternalId"] = Member.GetSet(() => ExternalId.New, v => ExternalId.New = (string)v),
                ["Closed"] = Member.GetSet(() => Closed.New, v => Closed.New = (bool)v),
                ["JournalPlan"] = Member.GetSet(() => JournalPlan.New, v => JournalPlan.New = (IEnumReferenceResult)v),
                ["ProcessInstructions"] = Member.Get(() => ProcessInstructions.Orig.ToList<object>()),
                ["DeletionAction"] = Member.GetSet(() => DeletionAction.New, v => DeletionAction.New = (IEnumReferenceResult)v),
                ["Keywords"] = Member.Get(() => Keywords.Orig.ToList<object>()),
                ["TaskGuideKey"] = Member.Get(() => f2Case.TaskGuideKey),
                ["ExternalAccess"] = Member.GetSet(() => ExternalAccess.New, v => ExternalAccess.New = (IEnumReferenceResult)v),
                ["PreviousCaseNumber"] = Member.GetSet(() => PreviousCaseNumber.New, v => PreviousCaseNumber.New = (string)v),
                ["ProgressCode"] = Member.GetSet(() => ProgressCode.New, v => ProgressCode.New = (IEnumReferenceResult)v),
                ["FieldData"] = Member.Get(() => FieldData.Value),
                ["FieldDataRecordScope"] = Member.Get(() => c.RecordScopeSpecifier == null ? null : new F2ScriptRecordScope(c.RecordScopeSpecifier, this)),
                ["Variables"] = Member.Get(() => Variables.Value),
                ["Responsible"] = Member.Get(() => Responsible.Orig.FirstOrDefault()),
                ["SupplementaryCaseWorkers"] = Member.Get(() => SupplementaryCaseWorkers.Orig.ToList<object>()),
                ["InvolvedParties"] = Member.Get(() => InvolvedParties.Orig.ToList<object>()),
                ["AccessRestrictions"] = Member.Get(() => (AccessRestrictions.Orig ?? new F2ScriptPartyGroup[0]).ToList<object>()),
                ["SetResponsible"] = Member.Get(() => F2ScriptMethod.OfParty(Type.SetResponsible, F2ScriptCaseType.SetResponsible_PartyReference, F2ScriptCaseType.SetResponsible_Party,
                    r => { Responsible.Clear(); Responsible.Add(r); })),
                ["ClearResponsible"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearResponsible, args => Responsible.Clear())),
                ["AddSupplementaryCaseWorker"] = Member.Get(() => F2ScriptMethod.OfParty(Type.AddSupplementaryCaseWorker, F2ScriptCaseType.AddSupplementaryCaseWorker_PartyReference,
                    F2ScriptCaseType.AddSupplementaryCaseWorker_Party, SupplementaryCaseWorkers.Add)),
                ["ClearSupplementaryCaseWorkers"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearSupplementaryCaseWorkers, args => SupplementaryCaseWorkers.Clear())),
                ["AddInvolvedParty"] = Member.Get(() => new StandardInvokableGroup(Type.AddInvolvedParty,
                    F2ScriptMethod.Void(F2ScriptCaseType.AddInvolvedParty_PartyReference, args => InvolvedParties.Add((F2ScriptPartyReference)args[0])),
                    F2ScriptMethod.Void(F2ScriptCaseType.AddInvolvedParty_PartyReference_Enum, args => InvolvedParties.Add(F2ScriptMethod.WithPartyType((F2ScriptPartyReference)args[0], args[1]))),
                    F2ScriptMethod.Void(F2ScriptCaseType.AddInvolvedParty_Party, args => InvolvedParties.Add(F2ScriptPartyReference.OfParty((F2ScriptParty)args[0]))),
                    F2ScriptMethod.Void(F2ScriptCaseType.AddInvolvedParty_Party_Enum, args => InvolvedParties.Add(F2ScriptMethod.WithPartyType(F2ScriptPartyReference.OfParty((F2ScriptParty)args[0]), args[1]))))),
                ["ClearInvolvedParties"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearInvolvedParties, args => InvolvedParties.Clear())),
                ["AddProcessInstruction"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.AddProcessInstruction, args => ProcessInstructions.Add((IEnumReferenceResult)args[0]))),
                ["ClearProcessInstructions"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearProcessInstructions, args => ProcessInstructions.Clear())),
                ["AddAccessRestriction"] = Member.Get(() => new StandardInvokableGroup(Type.AddAccessRestriction,
                    F2ScriptMethod.Void(F2ScriptCaseType.AddAccessRestriction_PartyGroupReference, args => AccessRestrictions.Add((F2ScriptPartyGroupReference)args[0])),
                    F2ScriptMethod.Void(F2ScriptCaseType.AddAccessRestriction_Party, args => AccessRestrictions.Add(F2ScriptPartyGroupReference.OfParty((F2ScriptParty)args[0]))))),
                ["ClearAccessRestrictions"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearAccessRestrictions, args => AccessRestrictions.Clear())),
                ["AddKeyword"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.AddKeyword, args => Keywords.Add((IEnumReferenceResult)args[0]))),
                ["ClearKeywords"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.ClearKeywords, args => Keywords.Clear())),
                ["Open"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.Open, args => Closed.New = false)),
                ["Close"] = Member.Get(() => F2ScriptMethod.Void(F2ScriptCaseType.Close, args => Closed.New = true)),
                ["Navigation"] = Member.GetSet(() => Navigation.New, v => Navigation.New = (string)v),
                ["Empty"] = Member.Get(() => new F2ScriptMethod(ExtendableTypeFactory.Value.Empty(), args => Id == null)),
            };
        }

        /// <summary>
        /// Returns the getter's result at the time of the call; for Empty that is a new method
        /// object on each read. An unknown name throws InvalidOperationException with the name as
        /// its message.
        /// </summary>
        public object AccessMember(string member)
        {
            if (!Members.TryGetValue(member, out var m))
                throw new InvalidOperationException(member);
            return m.Getter();
        }

        /// <summary>
        /// Names that are unknown or have no setter, such as Id, CaseNumber or the Add and Clear
        /// methods, throw InvalidOperationException. Otherwise the setter stores the value in the
        /// script value's New.
        /// </summary>
        public void AssignMember(string member, object value)
        {
            if (!Members.TryGetValue(member, out var m) || m.Setter == null)
                throw new InvalidOperationException(member);
            m.Setter(value);
        }

        /// <summary>
        /// A null sequence gives an empty list, so party lists never start from null; each party is
        /// converted with F2ScriptParty.OfScriptParty.
        /// </summary>
        private static List<F2ScriptParty> PartiesOf(IEnumerable<ScriptParty> parties)
            => parties?.Select(F2ScriptParty.OfScriptParty).ToList() ?? new List<F2ScriptParty>();

        /// <summary>
        /// A case with no calculation environment gives an empty dictionary. Otherwise the
        /// environment promoted for the case's record scope is converted entry by entry. A key that
        /// is a declared identifier converts with that identifier's type, and any other key
        /// converts with a null type. The case's writable flag is passed to every conversion.
        /// </summary>
        private static IReadOnlyDictionary<string, object> TransformCalculationEnvironment(ScriptCase c, F2ScriptEnvironment env)
        {
            var calculationEnvironment = c.CalculationEnvironment.Value;
            if (calculationEnvironment == null)
                return new Dictionary<string, object>();
            var identifiers = calculationEnvironment.IdentifierDeclarations;
            return calculationEnvironment.GetPromotedCalculationEnvironment(c.RecordScopeSpecifier).ToDictionary(
                kvp => kvp.Key,
                kvp => F2ScriptValueConversion.UIRulesValueToF2Script(kvp.Value, identifiers.IsIdentifier(kvp.Key) ? identifiers.GetIdentifier(kvp.Key).Type : null, env, c.IsWritable));
        }
    }
}
