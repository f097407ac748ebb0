/*
 * Supplies task guide log writer arguments; the boolean asks for alerts to be suppressed.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface IHaveTaskGuideLogEntryWriterArgs
    {
        TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert);
    }
}
