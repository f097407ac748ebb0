/*
 * External delivery states of a digital mail dispatch: awaiting, delivered or planned.
 */
namespace PrivaVia.Product.F2.Common.DigitalMail
{
	public enum DigitalMailDispatchExternalStatus
	{
		Awaiting,
		Delivered,
		Planned
	}
}
