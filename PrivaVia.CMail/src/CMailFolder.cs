/*
 * Reaches a folder's session through its store.
 */
namespace PrivaVia.CMail
{
	public static class CMailFolder
	{
		public static ICMSession GetSession(this ICMFolder folder)
		{
			return folder.Store.Session;
		}
	}
}
