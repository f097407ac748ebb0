/*
 * Describes the script type for a Case to the type checker: a table of members keyed by name,
 * saying for each one whether it can be read, assigned or invoked and what type it has.
 * MemberAccessible, MemberAssignable, MemberType and GetListType all resolve names through
 * GetMember. The guide's identifiers are converted to script types lazily, on the first use of
 * FieldData or Variables, and both members share that one converted set. The writability flag
 * given to the constructor gates assignment to Case members and is also passed into the conversion
 * of the guide identifiers. Invokable members are described by signatures, and overloads are
 * grouped by name together with the environment's type converter.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;

public class F2ScriptCaseType : ExpressionType, ITypeMemberAccess, ITypeMemberAssign
{
    public string Name => "Case";
    /// <summary>
    /// Built at most once per instance, on the first read of Value, and then reused by every
    /// FieldData and Variables lookup.
    /// </summary>
    public System.Lazy<IIdentifierDeclarations> TransformedIdentifiers { get; }

    public F2ScriptTypeEnvironment TypeEnvironment { get; }
    public bool IsWritable { get; }
    public bool IsImported { get; }

    public F2ScriptCaseType(F2ScriptTypeEnvironment typeEnvironment, bool isWritable, bool isImported)
        : base(TypeId.ScriptType)
    {
        TypeEnvironment = typeEnvironment;
        IsWritable = isWritable;
        IsImported = isImported;
        // The lambda reads typeEnvironment.GuideIdentifiers only when it first runs, so the
        // conversion sees the identifiers as they are at first use, not at construction.
        TransformedIdentifiers = new System.Lazy<IIdentifierDeclarations>(() => TransformIdendifierDeclarations(typeEnvironment.GuideIdentifiers,isWritable));
    }

    /// <summary>
    /// The member lookup that all operations eventually end up calling for Case
    /// </summary>
    public Member GetMember(string memberName)
    {
        // Unknown names fall through to null, which the other lookups treat as "not accessible"
        // and as having no type. Assignability comes from the returned Member, and
        // MemberAssignable also requires IsWritable.
        switch (memberName)
        {
            case "Id": return Member.Get(IntegerType);
            case "CaseNumber": return Member.Get(StringType);
            case "Title": return Member.GetSet(StringType);
            case "Deadline": return Member.GetSet(DateType);
            case "CreatedDate": return Member.Get(DateType);
            case "ModifiedDate": return Member.Get(DateType);
            case "CprNumber": return Member.GetSet(StringType);
            case "ExternalId": return Member.GetSet(StringType);
            case "Closed": return Member.GetSet(BoolType);
            case "JournalPlan": return Member.GetSet(ExtendableTypeFactory.Value.Enum());
            case "ProcessInstructions": return Member.Get(ExtendableTypeFactory.Value.EnumList());
            case "DeletionAction": return Member.GetSet(ExtendableTypeFactory.Value.Enum());
            case "Keywords": return Member.Get(ExtendableTypeFactory.Value.EnumList());
            case "TaskGuideKey": return Member.Get(StringType);
            case "ExternalAccess": return Member.GetSet(ExtendableTypeFactory.Value.Enum());
            case "PreviousCaseNumber": return Member.GetSet(StringType);
            case "ProgressCode": return Member.GetSet(ExtendableTypeFactory.Value.Enum());

            // A new field-data type is created on each lookup, but it wraps the shared, lazily
            // converted identifiers, so the conversion itself is not repeated.
            case "FieldData": return Member.Get(new F2ScriptFieldDataType(TransformedIdentifiers.Value, IsWritable, IsImported));
            case "FieldDataRecordScope":
                // Available only when the environment defines a list type; otherwise the member is
                // reported as inaccessible, and MemberType returns null for it.
                if (TypeEnvironment.ListType != null)
                    return Member.Get(ExtendableTypeFactory.Value.RecordScope(TypeEnvironment.ListType));
                else
                    return null;
            case "Variables": return Member.Get(new F2ScriptVariablesType(TransformedIdentifiers.Value, IsImported));
                     
            case "Responsible": return Member.Get(F2ScriptTypes.Party);
            case "SupplementaryCaseWorkers": return Member.Get(F2ScriptTypes.PartyList);
            case "InvolvedParties": return Member.Get(F2ScriptTypes.PartyList);
            case "AccessRestrictions": return Member.Get(F2ScriptTypes.PartyGroupList);
                    
            // Methods are exposed as members whose type is their invokable signature; the instance
            // groups read TypeEnvironment.TypeConverter each time they are built.
            case "SetResponsible": return Member.Get(SetResponsible);
            case "ClearResponsible": return Member.Get(ClearResponsible);
            case "AddSupplementaryCaseWorker": return Member.Get(AddSupplementaryCaseWorker);
            case "ClearSupplementaryCaseWorkers": return Member.Get(ClearSupplementaryCaseWorkers);
            case "AddInvolvedParty": return Member.Get(AddInvolvedParty);
            case "ClearInvolvedParties": return Member.Get(ClearInvolvedParties);
            case "AddProcessInstruction": return Member.Get(AddProcessInstruction);
            case "ClearProcessInstructions": return Member.Get(ClearProcessInstructions);
            case "AddAccessRestriction": return Member.Get(AddAccessRestriction);
            case "ClearAccessRestrictions": return Member.Get(ClearAccessRestrictions);
            case "AddKeyword": return Member.Get(AddKeyword);
            case "ClearKeywords": return Member.Get(ClearKeywords);

            case "Open": return Member.Get(Open);
            case "Close": return Member.Get(Close);

            case "Navigation": return Member.GetSet(StringType);

            case "Empty": return Member.Get(F2ScriptTypes.Empty);
        }
        return null;
    }

    public bool MemberAccessible(string member)
    {
        return GetMember(member) != null;
    }

    public bool MemberAssignable(string member)
    {
        // Short-circuits on IsWritable, so on a Case built with isWritable false even a GetSet
        // member such as Title is not assignable. An unknown name makes the null-conditional yield
        // null, and comparing that with true gives false.
        return IsWritable && GetMember(member)?.MemberAssignable == true;
    }

    public ExpressionType MemberType(string member)
    {
        return GetMember(member)?.MemberType;
    }

    /// <summary>
    /// Every Case type compares equal to every other, whatever its writability, import flag or
    /// environment. GetHashCode returns one value per class to stay consistent with this.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is F2ScriptCaseType;
    }

    public override int GetHashCode()
    {
        return typeof(F2ScriptCaseType).GetHashCode();
    }

    /// <summary>
    /// Declares the guide's properties and variables in a new scope, with their types converted to F2Script types
    /// </summary>
    /// <param name="guideIdentifiers">The identifiers defined for a guide</param>
    /// <param name="isWritable">Whether the converted types may be written to</param>
    private IIdentifierDeclarations TransformIdendifierDeclarations(IIdentifierDeclarations guideIdentifiers, bool isWritable)
    {
        // The new scope keeps each identifier's name along with its constant or anonymous flag;
        // only the type is replaced by its converted script type.
        var result = guideIdentifiers.CreateNewScope();
        
        foreach(var property in guideIdentifiers.Properties)
        {
            result.DeclareProperty(new Property(property.Name, F2ScriptTypeConversion.UIRulesTypeToF2Script(property.Type, TypeEnvironment, isWritable), property.IsConstant));
        }

        foreach (var variable in guideIdentifiers.Variables)
        {
            result.DeclareVariable(new Variable(variable.Name, F2ScriptTypeConversion.UIRulesTypeToF2Script(variable.Type, TypeEnvironment, isWritable), variable.IsAnonymous));
        }

        return result;
    }

    /// <summary>
    /// Looks in field data first and in variables second, so a list name present in both resolves
    /// to the field-data one. The casts assume the name refers to a list type, and a found type of
    /// another kind throws InvalidCastException.
    /// </summary>
    public F2ScriptListType GetListType(string listName)
    {
        var fieldData = (F2ScriptFieldDataType)MemberType("FieldData");

        if (fieldData.MemberAccessible(listName))
            return (F2ScriptListType)fieldData.MemberType(listName);

        var variables = (F2ScriptVariablesType)MemberType("Variables");
        return (F2ScriptListType)variables.MemberType(listName);
    }

    #region Invokables
    /// <summary>
    /// Each of these expression-bodied properties builds a new signature on every read. The group
    /// below accepts either a party reference or a party.
    /// </summary>
    public static StandardInvokableType SetResponsible_PartyReference => new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
    public static StandardInvokableType SetResponsible_Party => new([F2ScriptTypes.Party], ScriptTypes.Void);
    public StandardInvokableGroupType SetResponsible => new("SetResponsible", TypeEnvironment.TypeConverter, [SetResponsible_PartyReference, SetResponsible_Party]);    


    public static StandardInvokableType ClearResponsible => new([], ScriptTypes.Void);


    public static StandardInvokableType AddSupplementaryCaseWorker_PartyReference => new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
    public static StandardInvokableType AddSupplementaryCaseWorker_Party => new([F2ScriptTypes.Party], ScriptTypes.Void);
    public StandardInvokableGroupType AddSupplementaryCaseWorker => new("AddSupplementaryCaseWorker", TypeEnvironment.TypeConverter, [AddSupplementaryCaseWorker_PartyReference, AddSupplementaryCaseWorker_Party]);


    public static StandardInvokableType ClearSupplementaryCaseWorkers => new([], ScriptTypes.Void);


    public static StandardInvokableType AddInvolvedParty_PartyReference => new([F2ScriptTypes.PartyReference], ScriptTypes.Void);
    /// <summary>
    /// Together with its neighbours this gives AddInvolvedParty four overloads: a party reference
    /// or a party, each with or without a trailing enum argument.
    /// </summary>
    public static StandardInvokableType AddInvolvedParty_PartyReference_Enum => new([F2ScriptTypes.PartyReference, ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
    public static StandardInvokableType AddInvolvedParty_Party => new([F2ScriptTypes.Party], ScriptTypes.Void);
    public static StandardInvokableType AddInvolvedParty_Party_Enum => new([F2ScriptTypes.Party, ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
    public StandardInvokableGroupType AddInvolvedParty => new("AddInvolvedParty", TypeEnvironment.TypeConverter, [AddInvolvedParty_PartyReference, AddInvolvedParty_PartyReference_Enum, AddInvolvedParty_Party, AddInvolvedParty_Party_Enum]);

    public static StandardInvokableType ClearInvolvedParties => new([], ScriptTypes.Void);


    /// <summary>
    /// Takes one enum argument and returns nothing; AddKeyword has the same shape.
    /// </summary>
    public static StandardInvokableType AddProcessInstruction => new([ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
    public static StandardInvokableType ClearProcessInstructions => new([], ScriptTypes.Void);

    
    /// <summary>
    /// Access restrictions accept a party group reference rather than a party reference, or a
    /// party.
    /// </summary>
    public static StandardInvokableType AddAccessRestriction_PartyGroupReference => new([F2ScriptTypes.PartyGroupReference], ScriptTypes.Void);
    public static StandardInvokableType AddAccessRestriction_Party => new([F2ScriptTypes.Party], ScriptTypes.Void);
    public StandardInvokableGroupType AddAccessRestriction => new("AddAccessRestriction", TypeEnvironment.TypeConverter, [AddAccessRestriction_PartyGroupReference, AddAccessRestriction_Party]);

    public static StandardInvokableType ClearAccessRestrictions => new([], ScriptTypes.Void);


    public static StandardInvokableType AddKeyword => new([ExtendableTypeFactory.Value.Enum()], ScriptTypes.Void);
    public static StandardInvokableType ClearKeywords => new([], ScriptTypes.Void);


    /// <summary>
    /// Open and Close take no arguments and return Void.
    /// </summary>
    public static StandardInvokableType Open => new([], ScriptTypes.Void);

    public static StandardInvokableType Close => new([], ScriptTypes.Void);
    #endregion
}
