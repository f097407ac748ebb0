/*
 * Action source kinds, numbered 0 to 2 in declaration order.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum ActionSourceType
    {
        TaskGuideItem,
        Form,
        TaskAction
    }
}
