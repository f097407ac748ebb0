/*
 * Maps a row of the Variants relation: a named condition that belongs to a task guide, optionally
 * limited to a record type, with an origin. Setters are protected, so values come from the
 * constructors or the database layer. The task guide key is set afterwards through
 * RegisterForeignKeys.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Variants;
using static PrivaVia.Database.Generic.Field;

namespace PrivaVia.Cabinet.Server.Server.Variants
{
    [Relation("Variants")]
    public class Variant
    {
        /// <summary>
        /// Auto-increment key, assigned by the database when the row is created.
        /// </summary>
        [Mapping(PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long TaskGuide_Id { get; protected set; }
        public string Name { get; protected set; }
        public string RecordType { get; protected set; }
        public string Condition { get; protected set; }
        public VariantOriginEnum Origin { get; protected set; }

        public Variant()
        {
        }
        
        /// <summary>
        /// Leaves RecordType null. VariantHandler treats a null RecordType as global when
        /// onlyGlobal is requested.
        /// </summary>
        public Variant(string name, string condition, VariantOriginEnum origin) 
            : this(name, null, condition, origin)
        {
        }

        public Variant(string name, string recordType, string condition, VariantOriginEnum origin)
        {
            Name = name;
            RecordType = recordType;
            Condition = condition;
            Origin = origin;
        }

        public void RegisterForeignKeys(long taskGuideId)
        {
            TaskGuide_Id = taskGuideId;
        }
    }
}
