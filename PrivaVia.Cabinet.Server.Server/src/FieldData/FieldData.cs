/*
 * Describes one persisted name/value entry grouped under a correlation id, stored in the FieldData
 * relation with a database-assigned Id. The parameterless constructor lets the mapping layer build
 * instances, while the other requires a non-empty correlation id and key but accepts a null Value.
 * After construction only Value can change from outside, through SetFieldDataValue.
 */
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.FieldData
{
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;

    [Relation("FieldData")]
    public class FieldData
    {
        #region Public Properties

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public string CorrelationId { get; protected set; }

        public string Key { get; protected set; }

        public string Value { get; protected set; }

        #endregion Public Properties

        #region Public Constructors

        public FieldData()
        {
        }

        public FieldData(string correlationId, string key, string value)
        { Condition.Requires(correlationId, "correlationId").IsNotNullOrEmpty();
            Condition.Requires(key, "key").IsNotNullOrEmpty();

            this.CorrelationId = correlationId;
            this.Key = key;
            this.Value = value;
        }

        #endregion Public Constructors

        #region Public Methods and Operators

        public void SetFieldDataValue(string value)
        {
            this.Value = value;
        }

        #endregion Public Methods and Operators
    }
}
