/*
 * Three modes for notification batch counters; their numbers follow declaration order.
 */
namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public enum NotificationsBatchCounters
    {
        IncludeAll              ,// 0
        OnlyShowsApprovals      ,// 1
        ExcludeDocumentsOnApprovals // 2
    }
}
