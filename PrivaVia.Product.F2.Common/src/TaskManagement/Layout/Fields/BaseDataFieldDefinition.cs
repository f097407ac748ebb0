/*
 * Extends a base field definition with optional emphasis and a help text drawn from three places.
 * Checking and display references run the base step first, then add the emphasis check and the
 * emphasis expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
    public class BaseDataFieldDefinition : BaseFieldDefinition
    {
        public EmphasizedDefinition? Emphasized { get; set; }

        [XmlElement("HelpText")]
        public string? HelpTextElement { get; set; }
        [XmlAttribute("HelpText")]
        public string? HelpTextAttribute { get; set; }
        /// <summary>
        /// An attribute wins over an element, which wins over the field's own help text; for
        /// example, with no attribute and the element "See note", the result is "See note".
        /// </summary>
        [XmlIgnore]
        public string? HelpText => HelpTextAttribute ?? HelpTextElement ?? FieldInfo?.HelpText;

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            Emphasized?.Check(args, ElementName + " '" + Name + "'");
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var result = base.GetDisplayVarReferences(args);
            
            var emphasisCondition = this.Emphasized?.Condition?.GetExpression();
            // Literal true or false conditions are skipped; any other condition, such as "Amount >
            // 10", is added.
            if (emphasisCondition is not null and not "true" and not "false")
                result = result.Append(args.CreateDisplayPair(emphasisCondition));
            var emphasisColor = this.Emphasized?.Color?.GetExpression();
            if (emphasisColor is not null)
                result = result.Append(args.CreateDisplayPair(emphasisColor));

            return result;
        }
    }
}
