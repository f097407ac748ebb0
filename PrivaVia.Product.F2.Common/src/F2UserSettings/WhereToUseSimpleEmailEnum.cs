/*
 * Flags for where simple email is used, and they combine; for example CreateEmail|ReplyEmail is 5.
 */
using System;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	[Flags]
	public enum WhereToUseSimpleEmailEnum
	{
		None = 0x00000000,
		CreateEmail = 0x00000001,
		UseNewEmailAsStandard = 0x00000002,
		ReplyEmail = 0x00000004,
		ForwardEmail = 0x00000008,
	}
}
