/*
 * Contract for a read-only long Id, named for task guides.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public interface IHaveTaskGuideId
    {
        long Id { get; }
    }
}
