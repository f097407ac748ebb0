/*
 * Describes a named enumeration type and its items in script form. The items are built from an
 * EnumerationTypeDefinition, in the definition's order.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptEnumType
    {
        public string Name { get; }
        public IReadOnlyCollection<ScriptEnumItem> Items { get; }

        public ScriptEnumType(string name, IReadOnlyCollection<ScriptEnumItem> items)
        {
            Name = name;
            Items = items;
        }

        /// <summary>
        /// The items are converted eagerly with ToList, so later changes to the definition's item
        /// collection do not show up here.
        /// </summary>
        public static ScriptEnumType OfEnumerationTypeDefinition(EnumerationTypeDefinition etd)
        {
            return new ScriptEnumType(etd.Name,
                etd.EnumerationItems.Select(ScriptEnumItem.OfEnumerationItemDefinition).ToList());
        }
    }
}
