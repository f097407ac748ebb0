/*
 * Types the factory scripts use to build single party references; it parallels the party group
 * factory, but every member yields PartyReference. Me and MyUnit are plain values. PartyNumber and
 * User are two-overload groups whose second form adds an integer organization number.
 * Organization, DistributionList, CPR, CVR and Party are single-signature callables. GetMember is
 * the shared dispatch for access checks and type lookup.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptPartyReferenceFactoryType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "PartyReferenceFactory";

		/// <summary>
		/// Read only by the PartyNumber and User groups, so a null environment shows up only when
		/// those members are looked up.
		/// </summary>
		public F2ScriptTypeEnvironment TypeEnvironment { get; }

		public static StandardInvokableType PartyNumber_PartyNo =>
			new StandardInvokableType(new[] {IntegerType}, F2ScriptTypes.PartyReference);

		public static StandardInvokableType PartyNumber_PartyNo_OrganizationNo => new StandardInvokableType(
			new[] {IntegerType, IntegerType}, F2ScriptTypes.PartyReference);

		/// <summary>
		/// Built on each read from the static signatures plus the environment's TypeConverter.
		/// nameof keeps the group name equal to its GetMember case.
		/// </summary>
		public StandardInvokableGroupType PartyNumber => new StandardInvokableGroupType(
			nameof(PartyNumber),
			TypeEnvironment.TypeConverter,
			PartyNumber_PartyNo,
			PartyNumber_PartyNo_OrganizationNo);

		public static StandardInvokableType User_User =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyReference);

		public static StandardInvokableType User_User_OrganizationNo => new StandardInvokableType(
			new[] {StringType, IntegerType}, F2ScriptTypes.PartyReference);

		public StandardInvokableGroupType User =>
			new StandardInvokableGroupType(nameof(User), TypeEnvironment.TypeConverter, User_User, User_User_OrganizationNo);

		public static StandardInvokableType Organization =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyReference);

		public static StandardInvokableType DistributionList =>
			new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyReference);

		public static StandardInvokableType CPR => new StandardInvokableType(new[] {StringType}, F2ScriptTypes.PartyReference);

		/// <summary>
		/// The only signature here that takes two strings rather than one.
		/// </summary>
		public static StandardInvokableType CVR =>
			new StandardInvokableType(new[] {StringType, StringType}, F2ScriptTypes.PartyReference);
		
		public static StandardInvokableType Party => new StandardInvokableType(new[] { F2ScriptTypes.Party }, F2ScriptTypes.PartyReference);

		public F2ScriptPartyReferenceFactoryType(F2ScriptTypeEnvironment typeEnvironment) : base(TypeId.ScriptType)
		{
			TypeEnvironment = typeEnvironment;
		}

		/// <summary>
		/// Unlike the group factory, this has no SecurityGroup member. Any unlisted name returns
		/// null, which makes MemberType throw.
		/// </summary>
		public Member GetMember(string memberName)
		{
			switch (memberName)
			{
				case "Me":
					return Member.Get(F2ScriptTypes.PartyReference);
				case "MyUnit":
					return Member.Get(F2ScriptTypes.PartyReference);
				case "PartyNumber":
					return Member.Get(PartyNumber);
				case "User":
					return Member.Get(User);
				case "Organization":
					return Member.Get(Organization);
				case "DistributionList":
					return Member.Get(DistributionList);
				 case "CPR":
					return Member.Get(CPR);
				 case "CVR":
					return Member.Get(CVR);
				case "Party":
					return Member.Get(Party);
				default:
					return null;
			}
		}

		public bool MemberAccessible(string member) { return GetMember(member) != null; }

		public ExpressionType MemberType(string member) { return GetMember(member).MemberType; }

		public override bool Equals(object obj) { return obj is F2ScriptPartyReferenceFactoryType; }

		public override int GetHashCode() { return typeof(F2ScriptPartyReferenceFactoryType).GetHashCode(); }
	}
}
