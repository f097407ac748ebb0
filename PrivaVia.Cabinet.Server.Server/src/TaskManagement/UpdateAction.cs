/*
 * Update modes with implicit values: None 0 as the default, Replace 1, Add 2.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum UpdateAction
    {
        None,
        Replace,
        Add
    }
}
