/*
 * Byte-sized impersonation scopes: perform all actions as the user, or handle approvals only.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.Impersonation
{
	public enum ImpersonationScope : byte
	{
		[Description("Can perform all actions")]
		SwitchToUser,
		[Description("Can handle approvals")]
		Approvals
	}
}
