/*
 * Base for group items: an id, a non-empty title, and an owning task guide attached later through
 * RegisterTaskGuide.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using CuttingEdge.Conditions;

    public class GroupItem
    {
        public long Id { get; protected set; }

        public string Title { get; protected set; }

        /// <summary>
        /// Remains null until RegisterTaskGuide is called.
        /// </summary>
        protected IHaveTaskGuideId Guide { get; set; }

        public GroupItem(long id, string title)
        {
            Condition.Requires(title, nameof(title)).IsNotNullOrEmpty();
            this.Id = id;
            this.Title = title;
        }

        public void RegisterTaskGuide(TaskGuide guide)
        {
            this.Guide = guide;
        }
    }
}
