/*
 * Data record of an action's id, title, list name and web-push flag.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class RubyDebugActionReference
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public bool IsWebPushAction { get; set; }
        public string ListName { get; set; }
    }
}
