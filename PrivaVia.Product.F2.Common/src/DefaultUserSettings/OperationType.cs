/*
 * Kinds of operation on default user settings, including pull and push.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings
{
	public enum OperationType
	{
		Create,
		Update,
		Pull,
		ReFetchDefaultSettingFromUser,
		Delete,
		Push
	}
}
