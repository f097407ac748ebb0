/*
 * Types the factory scripts use to build party group references. Me and MyUnit are plain reference
 * values, and Organization and Party are single-signature callables. SecurityGroup, PartyNumber
 * and User are overload groups of two signatures each, the second adding an integer organization
 * number. Every member yields the PartyGroupReference type. GetMember is the one dispatch point
 * that both MemberAccessible and MemberType use.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptPartyGroupReferenceFactoryType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "F2ScriptPartyGroupReferenceFactory";

		/// <summary>
		/// Only the overload groups read it. A null environment is therefore accepted by the
		/// constructor and fails only when one of those three members is looked up.
		/// </summary>
		public F2ScriptTypeEnvironment TypeEnvironment { get; }

		public static StandardInvokableType SecurityGroup_Name =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyGroupReference);

		public static StandardInvokableType SecurityGroup_Name_OrganizationNo => new StandardInvokableType(
			new[] {StringType, IntegerType}, F2ScriptTypes.PartyGroupReference);

		/// <summary>
		/// Instance rather than static because it needs the environment's TypeConverter. The group
		/// is rebuilt on every read and names itself via nameof, so its name matches the GetMember
		/// case string.
		/// </summary>
		public StandardInvokableGroupType SecurityGroup => new StandardInvokableGroupType(
			nameof(SecurityGroup),
			TypeEnvironment.TypeConverter,
			SecurityGroup_Name,
			SecurityGroup_Name_OrganizationNo);

		public static StandardInvokableType PartyNumber_PartyNo =>
			new StandardInvokableType(new[] {IntegerType}, F2ScriptTypes.PartyGroupReference);

		public static StandardInvokableType PartyNumber_PartyNo_OrganizationNo => new StandardInvokableType(
			new[] {IntegerType, IntegerType}, F2ScriptTypes.PartyGroupReference);

		public StandardInvokableGroupType PartyNumber => new StandardInvokableGroupType(
			nameof(PartyNumber),
			TypeEnvironment.TypeConverter,
			PartyNumber_PartyNo,
			PartyNumber_PartyNo_OrganizationNo);

		public static StandardInvokableType User_User =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyGroupReference);

		public static StandardInvokableType User_User_OrganizationNo => new StandardInvokableType(
			new[] {StringType, IntegerType}, F2ScriptTypes.PartyGroupReference);

		public StandardInvokableGroupType User => new StandardInvokableGroupType(nameof(User), TypeEnvironment.TypeConverter, User_User, User_User_OrganizationNo);

		public static StandardInvokableType Organization =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyGroupReference);
		
		/// <summary>
		/// Takes an existing value of the script Party type rather than a name or number.
		/// </summary>
		public static StandardInvokableType Party => new StandardInvokableType(new[] { F2ScriptTypes.Party }, F2ScriptTypes.PartyGroupReference);

		public F2ScriptPartyGroupReferenceFactoryType(F2ScriptTypeEnvironment typeEnvironment) : base(TypeId.ScriptType)
		{
			TypeEnvironment = typeEnvironment;
		}

		public override bool Equals(object obj) { return obj is F2ScriptPartyGroupReferenceFactoryType; }

		public override int GetHashCode() { return typeof(F2ScriptPartyGroupReferenceFactoryType).GetHashCode(); }

		/// <summary>
		/// Names are matched exactly and case-sensitively. For example, "PartyNumber" returns the
		/// two-overload group, while "partynumber" returns null, and MemberType would then throw on
		/// that null.
		/// </summary>
		public Member GetMember(string memberName)
		{
			switch (memberName)
			{
				case "Me":
					return Member.Get(F2ScriptTypes.PartyGroupReference);
				case "MyUnit":
					return Member.Get(F2ScriptTypes.PartyGroupReference);
				case "SecurityGroup":
					return Member.Get(SecurityGroup);
				case "PartyNumber":
					return Member.Get(PartyNumber);
				case "User":
					return Member.Get(User);
				case "Organization":
					return Member.Get(Organization);
				case "Party":
					return Member.Get(Party);
				default:
					return null;
			}
		}

		public bool MemberAccessible(string member) { return GetMember(member) != null; }
		
		public ExpressionType MemberType(string member) { return GetMember(member).MemberType; }
	}

}
