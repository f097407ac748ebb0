/*
 * Update types with implicit values: None 0 as the default, FromNow 1, PlusExisting 2.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum UpdateTypeEnum
    {
        None,
        FromNow,
        PlusExisting
    }
}
