/*
 * Flags for identity reference item kinds. Each basic kind owns one bit from 0x00001 to 0x20000.
 * The last four members are unions of those bits, so one value names a set of kinds that a bitwise
 * AND can test.
 */
using System;
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.IdentityReferences
{
	[Flags]
	public enum IdentityReferenceItemType
	{
		/// <summary>
		/// Zero, so it owns no bit, and HasFlag(Unknown) is true for every value.
		/// </summary>
		Unknown = 0x00000,
		[Description("Me#IdentityReferenceItemType")]
		Me = 0x00001,
		[Description("MyUnit#IdentityReferenceItemType")]
		MyUnit = 0x00002,
		[Description("User#IdentityReferenceItemType")]
		User = 0x00004,
		[Description("Unit#IdentityReferenceItemType")]
		Unit = 0x00008,
		[Description("Team#IdentityReferenceItemType")]
		Team = 0x00010,
		[Description("DistributionList#IdentityReferenceItemType")]
		DistributionList = 0x00020,
		[Description("ExternalParty#IdentityReferenceItemType")]
		ExternalParty = 0x00040,
		[Description("AccessGroup#IdentityReferenceItemType")]
		AccessGroup = 0x00080,
		[Description("Keywords#IdentityReferenceItemType")]
		Keywords = 0x00100,
		[Description("JournalPlans#IdentityReferenceItemType")]
		JournalPlans = 0x00200,
		[Description("ActionCodes#IdentityReferenceItemType")]
		ActionCodes = 0x00400,
		[Description("DisposalCodes#IdentityReferenceItemType")]
		DisposalCodes = 0x00800,
		[Description("ProgressCode#IdentityReferenceItemType")]
		ProgressCode = 0x01000,
		[Description("Deadline#IdentityReferenceItemType")]
		Deadline = 0x02000,
		[Description("TaskGuide#IdentityReferenceItemType")]
		TaskGuide = 0x04000,
		[Description("Title#IdentityReferenceItemType")]
		Title = 0x08000,
		[Description("DossierSender#IdentityReferenceItemType")]
		DossierSender = 0x10000,
		[Description("AccessGroupBlank#IdentityReferenceItemType")]
		AccessGroupBlank = 0x20000,
		
		/// <summary>
		/// 0x1|0x2|0x4|0x8 gives 0xF, so (kind &amp; Responsible) != 0 holds for Me, MyUnit, User
		/// or Unit.
		/// </summary>
		[Description("Responsible#IdentityReferenceItemType")]
		Responsible = Me | MyUnit | User | Unit,
		/// <summary>
		/// 0xF|0x10|0x80 gives 0x9F, that is 159.
		/// </summary>
		[Description("AccessLimitation#IdentityReferenceItemType")]
		AccessLimitation = Me | MyUnit | User | Unit | Team | AccessGroup,
		/// <summary>
		/// 0xF|0x10|0x20 gives 0x3F, that is 63.
		/// </summary>
		[Description("SupplementaryParties#IdentityReferenceItemType")]
		SupplementaryParties = Me | MyUnit | User | Unit | Team | DistributionList,
		/// <summary>
		/// 0xF|0x20|0x40|0x10000 gives 0x1006F, that is 65647, so DossierSender is the only member
		/// above 0xFFFF in this set.
		/// </summary>
		[Description("CaseParties#IdentityReferenceItemType")]
		CaseParties = Me | MyUnit | User | Unit | DistributionList | ExternalParty | DossierSender
	}
}
