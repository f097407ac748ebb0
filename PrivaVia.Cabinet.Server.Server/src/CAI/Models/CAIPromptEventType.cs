/*
 * Lists the three kinds of change a CAI prompt event can record.
 */
namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
    public enum CAIPromptEventType
    {
        Created = 0,
        Updated = 1,
        Deleted = 2
    }
}
