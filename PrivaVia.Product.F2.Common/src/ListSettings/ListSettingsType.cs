/*
 * List settings kinds, Standard through Other, plus a ToBeIgnored value.
 */
namespace PrivaVia.Product.F2.Common.ListSettings
{
	public enum ListSettingsType
	{
		Standard,
		List,
		Folder,
		MeetingForum,
		Meeting,
		Other,
		ToBeIgnored
	}
}
