/*
 * A group in its runtime form: a key, a title and an active flag. It is built either from raw
 * values or from a GroupDeclaration, with the active state supplied by the caller.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using CuttingEdge.Conditions;

    public class Group : GroupItem
    {
        public string Key { get; protected set; }

        public bool Active { get; protected set; }

        /// <summary>
        /// The key must not be null or empty. The base constructor enforces the same rule on the
        /// title.
        /// </summary>
        public Group(long id, string key, string title, bool active)
            : base(id, title)
        {
            Condition.Requires(key, nameof(key)).IsNotNullOrEmpty();
            this.Key = key;
            this.Title = title;
            this.Active = active;
        }

        public Group(GroupDeclaration gd, bool active)
            : this(gd.Id, gd.Key, gd.Title, active)
        {
        }

        /// <summary>
        /// Sets the flag to the given value, so it can deactivate as well as activate.
        /// </summary>
        public void Activate(bool active) => this.Active = active;
    }
}
