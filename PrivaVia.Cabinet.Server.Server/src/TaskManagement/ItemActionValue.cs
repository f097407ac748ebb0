using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Value with fixed script type. Accessible in C# when executing job actions.
    /// </summary>
    [Relation("TaskGuideItemActionValue")]
    public class ItemActionValue
    {
        /// <summary>
        /// Id has a public setter so the database layer can fill in the generated key after insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// Set only through RegisterForeignKeys, once the parent item action has an Id.
        /// </summary>
        public long ItemAction_Id { get; protected set; }

        /// <summary>
        /// Value type which defines where the value will be assigned.
        /// </summary>
        public ItemActionValueType ActionType { get; protected set; }

        public string Key { get; protected set; }

        public string Value { get; protected set; }

        public ItemActionValue() { }

        public ItemActionValue(ItemActionValueType actionType, string value)
        {
            ActionType = actionType;
            Value = value;
        }

        /// <summary>
        /// Key is optional; the two-argument constructor leaves it null.
        /// </summary>
        public ItemActionValue(ItemActionValueType actionType, string key, string value) : this(actionType, value)
        {
            Key = key;
        }

        public void RegisterForeignKeys(long itemAction_Id)
        {
            ItemAction_Id = itemAction_Id;
        }
    }
}
