/*
 * GDPR search argument kinds with bit values. This set adds Text at 0x0008.
 */
namespace PrivaVia.Product.F2.Common.GDPR
{
	public enum GDPRSearchArgumentType
	{
		Party = 0x0001,
		CPR = 0x0002,
		Email = 0x0004,
		Text = 0x0008
	}
}
