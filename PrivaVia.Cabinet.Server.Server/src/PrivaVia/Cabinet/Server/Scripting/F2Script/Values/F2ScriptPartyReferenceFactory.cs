/*
 * Lets scripts build party references. "Me" and "MyUnit" give fixed references. Every other name
 * gives an invokable object that converts the script arguments and passes them to the matching
 * F2ScriptPartyReference factory. GetMember maps a member name to a Member built from a lambda,
 * and AccessMember returns what that Member's getter yields. "PartyNumber" and "User" are groups
 * with two overloads each, typed by the F2ScriptPartyReferenceFactoryType built in the
 * constructor. The other methods each have a single static invokable type.
 */
#nullable enable
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
public class F2ScriptPartyReferenceFactory: IValueMemberAccess
{
  /// <summary>
  /// Built once per instance from the environment's type environment. The two method groups take
  /// their overload sets (PartyNumber, User) from it.
  /// </summary>
  public F2ScriptPartyReferenceFactoryType Type { get; }
  ExpressionType IValue.Type => Type;
  ITypeMemberAccess IValueMemberAccess.Type => Type;
	public F2ScriptPartyReferenceFactory(F2ScriptEnvironment f2ScriptEnvironment)
	{
    Type = new F2ScriptPartyReferenceFactoryType(f2ScriptEnvironment.TypeEnvironment);
	}
  /// <summary>
  /// Each entry hands Member.Get a lambda instead of a built object. An unlisted name gives null.
  /// </summary>
  public Member? GetMember(string memberName) =>
    memberName switch
		{
      "Me" => Member.Get(() => F2ScriptPartyReference.Me),
      "MyUnit" => Member.Get(() => F2ScriptPartyReference.MyUnit),
      "PartyNumber" => Member.Get(() => new PartyNumberMethodGroup(Type)),
      "User" => Member.Get(() => new UserMethodGroup(Type)),
      "Organization" => Member.Get(() => new OrganizationMethod()),
      "DistributionList" => Member.Get(() => new DistributionListMethod()),
      "CPR" => Member.Get(() => new CPRMethod()),
      "CVR" => Member.Get(() => new CVRMethod()),
      "Party" => Member.Get(() => new PartyMethod()),
      _ => null
    };
  /// <summary>
  /// Resolves the name through GetMember and returns its getter's value, so only the names listed
  /// there resolve.
  /// </summary>
  public object AccessMember(string member) => GetMember(member)!.Getter();
  public class PartyNumberMethodGroup: StandardInvokableGroup
  {
    /// <summary>
    /// Binds the PartyNumber overload set to two implementations: party number alone, or party
    /// number plus organization number.
    /// </summary>
    public PartyNumberMethodGroup(F2ScriptPartyReferenceFactoryType type): base(type.PartyNumber, new PartyNumberMethod_PartyNo(), new PartyNumberMethod_PartyNo_OrganizationNo()) { }
    public class PartyNumberMethod_PartyNo: IValueInvokable 
    {
      public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.PartyNumber_PartyNo;
      ExpressionType IValue.Type => Type;
      ITypeInvokable IValueInvokable.Type => Type;
      public object Invoke(IReadOnlyList<object> args) 
      {
        // The single argument is taken as object and narrowed with Convert.ToInt32. For example, a
        // long 42 becomes 42, a long above Int32.MaxValue throws OverflowException, and a numeric
        // string such as "42" is parsed.
        var v1 = ArgsValueConversion.ConvertValues<object>(args);
        return F2ScriptPartyReference.OfPartyNumber(Convert.ToInt32(v1));
      }
    }
    public class PartyNumberMethod_PartyNo_OrganizationNo: IValueInvokable 
    {
      public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.PartyNumber_PartyNo_OrganizationNo;
      ExpressionType IValue.Type => Type;
      ITypeInvokable IValueInvokable.Type => Type;
      public object Invoke(IReadOnlyList<object> args) 
      {
        // The party number is taken as object and the organization number as long, and both are
        // narrowed to int. For example, 7L becomes 7, while 3000000000L throws OverflowException.
        var (v1, v2) = ArgsValueConversion.ConvertValues<object, long>(args);
        return F2ScriptPartyReference.OfPartyNumberAndOrganizationNumber(Convert.ToInt32(v1), Convert.ToInt32(v2));
      }
    }
  }
  public class UserMethodGroup: StandardInvokableGroup
  {
    /// <summary>
    /// Binds the User overload set to two implementations: a user string alone, or a user string
    /// plus an organization number.
    /// </summary>
    public UserMethodGroup(F2ScriptPartyReferenceFactoryType type): base(type.User, new UserMethod_User(), new UserMethod_User_OrganizationNo()) { }
    public class UserMethod_User: IValueInvokable 
    {
      public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.User_User;
      ExpressionType IValue.Type => Type;
      ITypeInvokable IValueInvokable.Type => Type;
      public object Invoke(IReadOnlyList<object> args) 
      {
        var v1 = ArgsValueConversion.ConvertValues<string>(args);
        // The user argument is passed as the converted string, with no further change.
        return F2ScriptPartyReference.OfUser(v1);
      }
    }
    public class UserMethod_User_OrganizationNo: IValueInvokable 
    {
      public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.User_User_OrganizationNo;
      ExpressionType IValue.Type => Type;
      ITypeInvokable IValueInvokable.Type => Type;
      public object Invoke(IReadOnlyList<object> args) 
      {
        var (v1, v2) = ArgsValueConversion.ConvertValues<string, object>(args);
        // Only the organization number is narrowed to int. The user string goes through unchanged.
        return F2ScriptPartyReference.OfUserAndOrganizationNumber(v1, Convert.ToInt32(v2));
      }
    }
  }
  public class OrganizationMethod: IValueInvokable 
  {
    public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.Organization;
    ExpressionType IValue.Type => Type;
    ITypeInvokable IValueInvokable.Type => Type;
    public object Invoke(IReadOnlyList<object> args) 
    {
      var v1 = ArgsValueConversion.ConvertValues<string>(args);
      return F2ScriptPartyReference.OfOrganization(v1);
    }
  }
  public class DistributionListMethod: IValueInvokable 
  {
    public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.DistributionList;
    ExpressionType IValue.Type => Type;
    ITypeInvokable IValueInvokable.Type => Type;
    public object Invoke(IReadOnlyList<object> args) 
    {
      var v1 = ArgsValueConversion.ConvertValues<string>(args);
      return F2ScriptPartyReference.OfDistributionList(v1);
    }
  }
  public class CPRMethod: IValueInvokable 
  {
    public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.CPR;
    ExpressionType IValue.Type => Type;
    ITypeInvokable IValueInvokable.Type => Type;
    public object Invoke(IReadOnlyList<object> args) 
    {
      var v1 = ArgsValueConversion.ConvertValues<string>(args);
      return F2ScriptPartyReference.OfCPR(v1);
    }
  }
  public class CVRMethod: IValueInvokable 
  {
    public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.CVR;
    ExpressionType IValue.Type => Type;
    ITypeInvokable IValueInvokable.Type => Type;
    public object Invoke(IReadOnlyList<object> args) 
    {
      // CVR is the one plain method here that takes two arguments. Both are strings and are passed
      // in order.
      var (v1, v2) = ArgsValueConversion.ConvertValues<string, string>(args);
      return F2ScriptPartyReference.OfCVR(v1, v2);
    }
  }
  public class PartyMethod: IValueInvokable 
  {
    public static StandardInvokableType Type => F2ScriptPartyReferenceFactoryType.Party;
    ExpressionType IValue.Type => Type;
    ITypeInvokable IValueInvokable.Type => Type;
    public object Invoke(IReadOnlyList<object> args) 
    {
      // Expects the argument already as an F2ScriptParty value instead of a number or string.
      var v1 = ArgsValueConversion.ConvertValues<F2ScriptParty>(args);
      return F2ScriptPartyReference.OfParty(v1);
    }
  }
	
}
