using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using RecordType = PrivaVia.F2.UIRules.Utility.Types.RecordType;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A value computed from each record of a drop-down's data source (its title or an output).
    /// </summary>
    public class DropDownListProperty : Property
    {
        public Expr Expression { get; private set; }
        public RecordType SourceRecordType { get; private set; }

        public DropDownListProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, Expr expression,
            ExpressionType type, RecordType sourceRecordType, string clrTypeName)
            : base(identifierInfo, name, title, type, clrTypeName, null, sourceRecordType?.Name, true)
        {
            Expression = expression;
            SourceRecordType = sourceRecordType;
        }
    }
}
