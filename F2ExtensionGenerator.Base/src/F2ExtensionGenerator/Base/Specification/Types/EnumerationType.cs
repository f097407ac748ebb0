using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Types
{
    /// <summary>
    /// An enumeration of an extension; Sort ("asc", "desc" or null) orders its items by title.
    /// </summary>
    public class EnumerationType : PrivaVia.F2.UIRules.Utility.Types.EnumerationType, IExtensionType
    {
        public string Sort { get; private set; }

        public EnumerationType(string name, IEnumerable<EnumerationItem> items, string sort = null)
            : base(name, SortItems(items, sort))
        {
            Sort = sort;
        }

        private static IEnumerable<EnumerationItem> SortItems(IEnumerable<EnumerationItem> items, string sort)
        {
            switch (sort?.ToLower())
            {
                case "asc": return items.OrderBy(i => i.Title).ToList();
                case "desc": return items.OrderByDescending(i => i.Title).ToList();
                default: return items;
            }
        }

        /// <summary>
        /// The enum that the model's properties name, each member with its title as description.
        /// </summary>
        public string CreateTypeDefinitionCode(IExtensionIdentifierInfo identifierInfo, string extensionName)
            => "\r\n    public enum @" + Name + "\r\n    {" + string.Concat(Items.Select(i => "\r\n      [Description(" + Layouts.Base.EscapeForCSharpString(i.Title) + ")] @" + i.Value + ",")) + "\r\n    }\r\n";
    }
}
