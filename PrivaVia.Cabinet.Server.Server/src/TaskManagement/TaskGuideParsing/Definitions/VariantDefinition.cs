using PrivaVia.Product.F2.Common.Variants;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Variant for JavaScript processes
    /// </summary>
    public class VariantDefinition : VariableBaseDefinition
    {
        [XmlElement("Condition")]
        public string Condition { get; set; }

        /// <summary>
        /// Origin of defined variant that refers to place it was defined: in guide XML or in fields XML
        /// </summary>
        public VariantOriginEnum Origin => VariantOriginEnum.TaskGuideOrigin;

        public override string GetExpressionString()
        {
            return Condition;
        }

        public override string GetVarType()
        {
            // A variant is a condition, so its type is always bool.
            return "bool";
        }
    }
}
