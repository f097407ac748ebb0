/*
 * Describes a text control whose content may span several text nodes, with optional emphasis.
 * Checking tests the joined text for localization and checks the emphasis. Display references add
 * the emphasis condition and color expressions, and the control reports no field references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class TextDefinition : ControlDefinition
    {
        [XmlText]
        public string[]? TextFragments { get; set; }
        /// <summary>
        /// Joins the fragments with no separator; for example, ["Total ", "due"] gives "Total due",
        /// and no fragments give an empty string.
        /// </summary>
        public string Text => string.Join("", TextFragments.DefaultEmpty());

        [XmlElement]
        public EmphasizedDefinition? Emphasized { get; set; }
        [XmlIgnore]
        public override string ElementName => "Text";

        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var result = base.GetDisplayVarReferences(args);
            
            var emphasisCondition = this.Emphasized?.Condition?.GetExpression();
            // Literal true and false conditions add no display reference; any other condition
            // does.
            if (emphasisCondition is not null and not "true" and not "false")
                result = result.Append(args.CreateDisplayPair(emphasisCondition));
            var emphasisColor = this.Emphasized?.Color?.GetExpression();
            if (emphasisColor is not null)
                result = result.Append(args.CreateDisplayPair(emphasisColor));
            return result;
        }

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            args.CheckLocalization(Text, " in Text element");
            Emphasized?.Check(args, "Text element");
        }
    }
}
