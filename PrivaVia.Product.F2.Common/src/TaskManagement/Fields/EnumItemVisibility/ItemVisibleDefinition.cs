/*
 * Groups the per-item, Default and All visibility rules of an ItemVisible XML element, and derives
 * from the per-item rules one generated boolean variable per enumeration value. Check validates
 * each rule that is present, then registers each generated variable through args.CheckVar under a
 * name built by NameGeneratedVar. GenerateVars gathers the (value, expression) pairs of all Item
 * rules, groups them by value and joins each group's expressions with OR. GetExpressions lists
 * every expression from the Items, All and Default rules without grouping them.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.EnumItemVisibility
{
    public class ItemVisibleDefinition
    {
        [XmlElement("Item")]
        public List<EnumItemVisibilityDefinition> Items { get; set; }

        [XmlElement("Default")]
        public EnumItemDefaultVisibilityDefinition DefaultItem { get; set; }

        [XmlElement("All")]
        public EnumItemAllVisibilityDefinition All { get; set; }

        public ItemVisibleDefinition()
        {
        }

        /// <summary>
        /// Makes a deep copy through each definition's copy constructor; parts that are absent in
        /// the source stay null rather than becoming empty.
        /// </summary>
        public ItemVisibleDefinition(ItemVisibleDefinition src)
        {
            if (src.Items != null)
                Items = src.Items.Select(i => new EnumItemVisibilityDefinition(i)).ToList();
            if (src.DefaultItem != null)
                DefaultItem = new EnumItemDefaultVisibilityDefinition(src.DefaultItem);
            if (src.All != null)
                All = new EnumItemAllVisibilityDefinition(src.All);
        }

        public void Check(CheckLayoutArgs args, InfoFieldDefinition field, EnumerationTypeDefinition enumType)
        {
            // Parts that are null are skipped. The per-item rules receive the whole field and the
            // enumeration type, while the other two receive only the field name.
            Items?.ForEach(i => i.Check(args, field, enumType));
            DefaultItem?.Check(args, field.Name);
            All?.Check(args, field.Name);
            // ToList materializes the lazy grouping once, before the loop.
            foreach (var gv in GenerateVars().ToList())
            {
                // The name is passed as a lambda, so NameGeneratedVar runs only if CheckVar
                // invokes it; for example, field "Status" and item "Open" give
                // "__Status_Open_GeneratedVar".
                args.CheckVar(new CheckVarArgs(gv.Expression, () => NameGeneratedVar(field.Name, gv.ItemName), false, "bool",
                    $"Generated enum item visibility for the field {field.Name} in {args.ContextDescription}", 
                    args.RecordScopes, args.Errors));
            }
        }

        /// <summary>
        /// Returns an empty sequence when Items is null; otherwise it returns a lazy sequence that
        /// is recomputed on each enumeration.
        /// </summary>
        public IEnumerable<(string ItemName, string Expression)> GenerateVars()
        {
            if (Items != null)
            {
                var itemExpressions = Items.SelectMany(i => i.GetItemExpressions());
                // The grouping key is the trimmed value string, compared exactly. For example, an
                // Item "A,B" with expression x and an Item "B" with expression y give the groups
                // A:[x] and B:[x, y].
                var groupedItemExpressions = itemExpressions.GroupBy(i => i.Value, i => i.Expression);
                // With the groups above, A becomes "(x)" and B becomes "(x) OR (y)".
                return groupedItemExpressions.Select(g => (g.Key, CombineExpressions(g)));
            }

            return Enumerable.Empty<(string, string)>();
        }

        private string CombineExpressions(IEnumerable<string> expressions)
        {
            // Wrapping each expression in parentheses keeps its own operators from binding across
            // the OR.
            return expressions.Select(e => $"({e})").StringJoin(" OR ");
        }

        public string NameGeneratedVar(string fieldName, string itemName)
        {
            return $"__{fieldName}_{itemName}_GeneratedVar";
        }

        public IEnumerable<string> GetExpressions()
        {
            var expressions = new List<string>();
            if (Items != null)
            {
                // Each Item contributes its expression once per listed value, so an Item with
                // values "A,B" adds the same expression twice.
                expressions.AddRange(Items.SelectMany(i => i.GetItemExpressions().Select(tuple => tuple.Expression)));
            }

            // The resulting order is the Items expressions, then All, then Default.
            if(All != null)
                expressions.Add(All.GetExpression());
            if (DefaultItem != null)
                expressions.Add(DefaultItem.GetExpression());
            return expressions;
        }
    }
}
