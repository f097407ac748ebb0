using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a F2 user setting operation.
    /// </summary>
    [Relation("F2UserDefaultSettingsOperationItem")]
    public class F2UserDefaultSettingsOperationItem
    {
        /// <summary>
        /// The id.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id
        {
            // Assigned by the database on insert.
            get;
            set;
        }

        /// <summary>
        /// Operation type id.
        /// </summary>
        public int OperationId
        {
            // Refers to the Id returned by CreateOperation, so the operation must be created
            // first.
            get;
            set;
        }

        /// <summary>
        /// Doc id.
        /// </summary>
        public int AffectedDocId
        {
            get;
            set;
        }

        /// <summary>
        /// Parameterless constructor required for row materialisation.
        /// </summary>
        public F2UserDefaultSettingsOperationItem()
        {

        }
    }
}
