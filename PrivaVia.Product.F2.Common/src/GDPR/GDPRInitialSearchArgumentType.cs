/*
 * Flags for an initial GDPR search by party, CPR or email; for example Party|Email is 5.
 */
using System;

namespace PrivaVia.Product.F2.Common.GDPR
{
	[Flags]
	public enum GDPRInitialSearchArgumentType
	{
		Party = 0x0001,
		CPR = 0x0002,
		Email = 0x0004
	}
}
