/*
 * Describes, for the script type checker, what a dossier value exposes: which member names exist,
 * whether each is read-only or also assignable, and the type each yields. GetMember is the single
 * lookup table; MemberAccessible, MemberAssignable and MemberType all answer by calling it. Method
 * members are described by invokable signatures, and overloaded ones are grouped with the
 * environment's type converter, so the TypeEnvironment passed to the constructor must be set
 * before any group property is read.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;

public class F2ScriptDossierType : ExpressionType, ITypeMemberAccess, ITypeMemberAssign
{
  /// <summary>
  /// Fixed display name of this script type, independent of the environment it was built with.
  /// </summary>
  public string Name => "Dossier";
  
  /// <summary>
  /// Source of the TypeConverter that every overload group below hands to its
  /// StandardInvokableGroupType; the static single signatures do not use it.
  /// </summary>
  public F2ScriptTypeEnvironment TypeEnvironment { get; }
  
  /// <summary>
  /// Expression-bodied with new, so each read builds a fresh signature object rather than returning
  /// a shared one.
  /// </summary>
  public static StandardInvokableType SetResponsible_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType SetResponsible_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  /// <summary>
  /// Instance rather than static because it needs TypeEnvironment; nameof makes the group's name
  /// the same string that GetMember matches, so renaming the property renames the script method
  /// too.
  /// </summary>
  public StandardInvokableGroupType SetResponsible =>
    new(nameof(F2ScriptDossierType.SetResponsible), TypeEnvironment.TypeConverter,
      SetResponsible_PartyReference, SetResponsible_Party);

  /// <summary>
  /// Takes no arguments and yields Void, the same shape used by every Clear member below.
  /// </summary>
  public static StandardInvokableType ClearResponsible => new([], ScriptTypes.Void);

  public static StandardInvokableType SetSender_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType SetSender_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType SetSender =>
    new(nameof(F2ScriptDossierType.SetSender), TypeEnvironment.TypeConverter,
      SetSender_PartyReference, SetSender_Party);

  public static StandardInvokableType ClearSender => new([], ScriptTypes.Void);

  public static StandardInvokableType AddReceiver_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddReceiver_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  /// <summary>
  /// Receivers is exposed as a read-only PartyList, so scripts change it through this group and
  /// ClearReceivers rather than by assignment.
  /// </summary>
  public StandardInvokableGroupType AddReceiver =>
    new(nameof(F2ScriptDossierType.AddReceiver), TypeEnvironment.TypeConverter,
      AddReceiver_PartyReference, AddReceiver_Party);

  public static StandardInvokableType ClearReceivers => new([], ScriptTypes.Void);

  public static StandardInvokableType AddCcReceiver_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddCcReceiver_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType AddCcReceiver =>
    new(nameof(F2ScriptDossierType.AddCcReceiver), TypeEnvironment.TypeConverter,
      AddCcReceiver_PartyReference, AddCcReceiver_Party);

  public static StandardInvokableType ClearCcReceivers => new([], ScriptTypes.Void);

  public static StandardInvokableType AddBccReceiver_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddBccReceiver_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType AddBccReceiver =>
    new(nameof(F2ScriptDossierType.AddBccReceiver), TypeEnvironment.TypeConverter,
      AddBccReceiver_PartyReference, AddBccReceiver_Party);

  public static StandardInvokableType ClearBccReceivers => new([], ScriptTypes.Void);

  public static StandardInvokableType AddSupplementaryCaseWorker_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddSupplementaryCaseWorker_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType AddSupplementaryCaseWorker =>
    new(nameof(F2ScriptDossierType.AddSupplementaryCaseWorker), TypeEnvironment.TypeConverter,
      AddSupplementaryCaseWorker_PartyReference, AddSupplementaryCaseWorker_Party);

  public static StandardInvokableType ClearSupplementaryCaseWorkers => new([], ScriptTypes.Void);

  public static StandardInvokableType AddSupplementaryUnit_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddSupplementaryUnit_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType AddSupplementaryUnit =>
    new(nameof(F2ScriptDossierType.AddSupplementaryUnit), TypeEnvironment.TypeConverter,
      AddSupplementaryUnit_PartyReference, AddSupplementaryUnit_Party);

  public static StandardInvokableType ClearSupplementaryUnits => new([], ScriptTypes.Void);

  /// <summary>
  /// Overload with a PartyReference and no enum; together with the three below it lets the enum
  /// second argument be omitted for either party form.
  /// </summary>
  public static StandardInvokableType AddInvolvedParty_PartyReference =>
    new([F2ScriptTypes.PartyReference], ScriptTypes.Void);

  public static StandardInvokableType AddInvolvedParty_PartyReference_Enum =>
    new([F2ScriptTypes.PartyReference, ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
  
  public static StandardInvokableType AddInvolvedParty_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public static StandardInvokableType AddInvolvedParty_Party_Enum =>
    new([F2ScriptTypes.Party, ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);

  /// <summary>
  /// The only group with four signatures: PartyReference or Party, each with or without an enum
  /// argument, for example AddInvolvedParty(p) or AddInvolvedParty(p, e).
  /// </summary>
  public StandardInvokableGroupType AddInvolvedParty =>
    new(nameof(F2ScriptDossierType.AddInvolvedParty), TypeEnvironment.TypeConverter,
      AddInvolvedParty_PartyReference, AddInvolvedParty_PartyReference_Enum,
      AddInvolvedParty_Party, AddInvolvedParty_Party_Enum);

  public static StandardInvokableType ClearInvolvedParties => new([], ScriptTypes.Void);

  /// <summary>
  /// Accepts a PartyGroupReference where the other Add members take a PartyReference, matching
  /// AccessRestrictions being a PartyGroupList.
  /// </summary>
  public static StandardInvokableType AddAccessRestriction_PartyGroupReference =>
    new([F2ScriptTypes.PartyGroupReference], ScriptTypes.Void);
  
  public static StandardInvokableType AddAccessRestriction_Party =>
    new([F2ScriptTypes.Party], ScriptTypes.Void);

  public StandardInvokableGroupType AddAccessRestriction =>
    new(nameof(F2ScriptDossierType.AddAccessRestriction), TypeEnvironment.TypeConverter,
      AddAccessRestriction_PartyGroupReference, AddAccessRestriction_Party);

  public static StandardInvokableType ClearAccessRestrictions => new([], ScriptTypes.Void);

  /// <summary>
  /// A single signature, not a group, so a call passes no type converter and must supply exactly
  /// one enum argument.
  /// </summary>
  public static StandardInvokableType AddKeyword =>
    new([ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
  public static StandardInvokableType ClearKeywords => new([], ScriptTypes.Void);

  public static StandardInvokableType PostMergeAndPermanentlyLockDocuments => new([], ScriptTypes.Void);

  /// <summary>
  /// Tags the base type as a script type; the environment is stored only for building the overload
  /// groups.
  /// </summary>
  public F2ScriptDossierType(F2ScriptTypeEnvironment typeEnvironment) : base(ExpressionType.TypeId.ScriptType)
  {
    TypeEnvironment = typeEnvironment;
  }

  /// <summary>
  /// Returns null for any name not listed; matching is an exact, case-sensitive string compare, so
  /// "title" yields null while "Title" yields a get/set string member.
  /// </summary>
  public Member GetMember(string member)
  {
    // Get marks a member read-only and GetSet marks it assignable; for example "Id" is readable
    // but not assignable, while "Deadline" can be read and assigned as a date.
    return member switch
    {
      "Id" => Member.Get(IntegerType),
      "Title" => Member.GetSet(StringType),
      "Deadline" => Member.GetSet(DateType),
      "LetterDate" => Member.GetSet(DateType),
      "ReceivedDate" => Member.GetSet(DateType),
      "SentDate" => Member.GetSet(DateType),
      "ReminderDate" => Member.GetSet(DateType),
      "Status" => Member.GetSet(StringType),
      "Archived" => Member.GetSet(BoolType),
      "CprNumber" => Member.GetSet(StringType),
      "Type" => Member.GetSet(StringType),
      "AccessLevel" => Member.GetSet(StringType),
      "PreviousCaseNumber" => Member.GetSet(StringType),
      "ExternalAccess" => Member.GetSet(ExtendableTypeFactory.Value.Enum()),
      "Responsible" => Member.Get(F2ScriptTypes.Party),
      "Sender" => Member.Get(F2ScriptTypes.Party),
      "Receivers" => Member.Get(F2ScriptTypes.PartyList),
      "CcReceivers" => Member.Get(F2ScriptTypes.PartyList),
      "BccReceivers" => Member.Get(F2ScriptTypes.PartyList),
      "SupplementaryCaseWorkers" => Member.Get(F2ScriptTypes.PartyList),
      "SupplementaryUnits" => Member.Get(F2ScriptTypes.PartyList),
      "InvolvedParties" => Member.Get(F2ScriptTypes.PartyList),
      "AccessRestrictions" => Member.Get(F2ScriptTypes.PartyGroupList),
      "InheritAccessRestrictions" => Member.GetSet(BoolType),
      "MatterNumber" => Member.Get(IntegerType),
      "VersionNumber" => Member.Get(IntegerType),
      "CreatedDate" => Member.Get(DateType),
      "ModifiedDate" => Member.Get(DateType),
      "Text" => Member.GetSet(StringType),
      "Navigation" => Member.GetSet(StringType),
      "ProcessStep" => Member.GetSet(ExtendableTypeFactory.Value.Enum()),
      "Documents" => Member.Get(F2ScriptTypes.DocumentReferenceList),
      "Keywords" => Member.Get(ExtendableTypeFactory.Value.EnumList()),
      nameof(F2ScriptDossierType.SetResponsible) => Member.Get(SetResponsible),
      nameof(F2ScriptDossierType.ClearResponsible) => Member.Get(ClearResponsible),
      nameof(F2ScriptDossierType.SetSender) => Member.Get(SetSender),
      nameof(F2ScriptDossierType.ClearSender) => Member.Get(ClearSender),
      nameof(F2ScriptDossierType.AddReceiver) => Member.Get(AddReceiver),
      nameof(F2ScriptDossierType.ClearReceivers) => Member.Get(ClearReceivers),
      nameof(F2ScriptDossierType.AddCcReceiver) => Member.Get(AddCcReceiver),
      nameof(F2ScriptDossierType.ClearCcReceivers) => Member.Get(ClearCcReceivers),
      nameof(F2ScriptDossierType.AddBccReceiver) => Member.Get(AddBccReceiver),
      nameof(F2ScriptDossierType.ClearBccReceivers) => Member.Get(ClearBccReceivers),
      nameof(F2ScriptDossierType.AddSupplementaryCaseWorker) =>
        Member.Get(AddSupplementaryCaseWorker),
      nameof(F2ScriptDossierType.ClearSupplementaryCaseWorkers) =>
        Member.Get(ClearSupplementaryCaseWorkers),
      nameof(F2ScriptDossierType.AddSupplementaryUnit) => Member.Get(AddSupplementaryUnit),
      nameof(F2ScriptDossierType.ClearSupplementaryUnits) => Member.Get(ClearSupplementaryUnits),
      nameof(F2ScriptDossierType.AddInvolvedParty) => Member.Get(AddInvolvedParty),
      nameof(F2ScriptDossierType.ClearInvolvedParties) => Member.Get(ClearInvolvedParties),
      nameof(F2ScriptDossierType.AddAccessRestriction) => Member.Get(AddAccessRestriction),
      nameof(F2ScriptDossierType.ClearAccessRestrictions) => Member.Get(ClearAccessRestrictions),
      nameof(F2ScriptDossierType.AddKeyword) => Member.Get(AddKeyword),
      nameof(F2ScriptDossierType.ClearKeywords) => Member.Get(ClearKeywords),
      "Empty" => Member.Get(F2ScriptTypes.Empty),
      _ => null
    };
  }

  /// <summary>
  /// True exactly when the lookup table knows the name, with no separate list to keep in step.
  /// </summary>
  public bool MemberAccessible(string member)
  {
    return GetMember(member) != null;
  }

  /// <summary>
  /// An unknown name gives null, which the null-conditional and ?? turn into false rather than an
  /// exception; "Responsible" also gives false because it is get-only.
  /// </summary>
  public bool MemberAssignable(string member) => GetMember(member)?.MemberAssignable ?? false;

  /// <summary>
  /// Call only with a name for which MemberAccessible is true, since GetMember's result is
  /// dereferenced without a null check.
  /// </summary>
  public ExpressionType MemberType(string member) => GetMember(member).MemberType;

  /// <summary>
  /// Every dossier type equals every other regardless of which TypeEnvironment it holds, so two
  /// instances built from different environments still compare equal.
  /// </summary>
  public override bool Equals(object obj)
  {
    return obj is F2ScriptDossierType;
  }

  /// <summary>
  /// Hashes the Type object, so all instances share one hash code, which is consistent with Equals
  /// treating them all as equal.
  /// </summary>
  public override int GetHashCode()
  {
    return typeof(F2ScriptDossierType).GetHashCode();
  }
}
