/*
 * A script with the item action id, context info and list name it belongs to, for debugging.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RubyDebugItemDTO
    {
        public string Script { get; set; }
        public long ItemActionId { get; set; }
        public string ContextInfo { get; set; }
        public string ListName { get; set; }
    }
}
