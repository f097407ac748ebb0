/*
 * Describes a property that holds a list of records. The CLR type name is derived from the record
 * item type, and the generated model property starts as an empty list.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A property holding a list of records.
    /// </summary>
    public class ListProperty : Property
    {
        /// <summary>
        /// The casts throw InvalidCastException unless listType is a ListType whose items are this
        /// namespace's RecordType. For example, an item ClassName "Person" gives the CLR type
        /// "List&lt;Person&gt;". The record name is always null.
        /// </summary>
        public ListProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, string defaultValue,
            ExpressionType listType, bool isConstant = false)
            : base(identifierInfo, name, title, listType, "List<" + ((RecordType)((ListType)listType).ItemType).ClassName + ">",
                defaultValue, null, isConstant)
        {
        }

        public ListType MyListType => (ListType)Type;

        public RecordType MyRecordType => (RecordType)MyListType.ItemType;

        /// <summary>
        /// With ClrTypeName "List&lt;Person&gt;", this gives " = new List&lt;Person&gt;();".
        /// </summary>
        protected override string CreateInitializer() => " = new " + ClrTypeName + "();";
    }
}
