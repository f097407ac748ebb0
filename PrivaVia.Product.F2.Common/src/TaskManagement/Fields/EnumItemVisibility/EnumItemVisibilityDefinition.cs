/*
 * Holds the three expression rules that decide which items of an enumeration field are visible.
 * Each Check runs the base ExpressionDefinition check under a context string naming the rule and
 * the field, then has the layout arguments type-check the expression, with all errors collected in
 * args.Errors. The All rule is checked against the type id "string->bool", while the Default and
 * per-item rules are checked against "bool"; the per-item rule also verifies that every listed
 * value exists in the enumeration. The copy constructors pass the source to the base, and the
 * per-item one also copies Values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.EnumItemVisibility
{
    public class EnumItemAllVisibilityDefinition : ExpressionDefinition
    {
        public EnumItemAllVisibilityDefinition()
        {
        }

        public EnumItemAllVisibilityDefinition(EnumItemAllVisibilityDefinition src) : base(src)
        {
        }

        public void Check(CheckLayoutArgs args, string fieldName)
        {
            // The All rule is checked against "string->bool" rather than "bool", and it passes
            // false as the second CheckVarArgs argument where the Default and per-item rules pass
            // true.
            const string typeId = "string->bool";
            var context = $"ItemVisible.All for DataField '{fieldName}' in {args.ContextDescription}";
            // The base check runs before the type check, and both report into the same error list.
            Check(context, args.Errors);
            args.CheckVar(new CheckVarArgs(GetExpression(), false, typeId, context, args.RecordScopes, args.Errors));
        }
    }

    public class EnumItemDefaultVisibilityDefinition : ExpressionDefinition
    {
        public EnumItemDefaultVisibilityDefinition()
        {
        }

        public EnumItemDefaultVisibilityDefinition(EnumItemDefaultVisibilityDefinition src) : base(src)
        {
        }

        public void Check(CheckLayoutArgs args, string fieldName)
        {
            const string typeId = "bool";
            var context = $"ItemVisible.Default for DataField '{fieldName}' in {args.ContextDescription}";
            Check(context, args.Errors);
            args.CheckVar(new CheckVarArgs(GetExpression(), true, typeId, context, args.RecordScopes, args.Errors));
        }
    }

    public class EnumItemVisibilityDefinition : ExpressionDefinition
    {
        [XmlAttribute("Values")]
        public string Values { get; set; }

        public EnumItemVisibilityDefinition()
        {
        }

        public EnumItemVisibilityDefinition(EnumItemVisibilityDefinition src) : base(src)
        {
            Values = src.Values;
        }

        public void Check(CheckLayoutArgs args, InfoFieldDefinition field, EnumerationTypeDefinition enumType)
        {
            const string typeId = "bool";
            var context = $"ItemVisible.Item for DataField '{field.Name}' in {args.ContextDescription}";
            Check(context, args.Errors);
            args.CheckVar(new CheckVarArgs(GetExpression(), true, typeId, context, args.RecordScopes, args.Errors));
            // Values are trimmed and then looked up in the enumeration; a missing Values is checked
            // like an empty one and reported as an invalid empty value.
            var values = (Values ?? "").Split(',').Select(v => v.Trim()).ToList();
            // Lookup is by exact key after trimming. For example, Values "A, B" checks "A" and
            // "B", while "A,,B" also checks an empty string, because this split keeps empty
            // entries.
            var invalidValues = values.Where(v => !enumType.EnumItemValueLookup.ContainsKey(v));
            // Each invalid entry produces its own error, so an unknown value listed twice is
            // reported twice.
            foreach(var invalidValue in invalidValues)
                args.Errors.Add($"Invalid enum Value '{invalidValue}' in {context}");
        }

        /// <summary>
        /// Expands the comma-separated Values into one (value, expression) pair per value, with
        /// every pair sharing this rule's single expression. Empty entries are dropped here, so a
        /// null or empty Values yields no pairs; for example, "A, B" gives ("A", expr) and ("B",
        /// expr). An entry of only spaces survives the split and becomes "" after trimming.
        /// </summary>
        public IEnumerable<(string Value, string Expression)> GetItemExpressions()
        {
            // Values is split when the method is called, but GetExpression runs only as the result
            // is enumerated.
            return (Values ?? "").Split(new[] {','}, System.StringSplitOptions.RemoveEmptyEntries).Select(s => (s.Trim(), GetExpression()));
        }
    }
}
