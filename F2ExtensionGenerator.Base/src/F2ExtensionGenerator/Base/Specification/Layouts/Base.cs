using PrivaVia.StringUtility;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// Common base of every layout element: its CSS class, the list property whose records it sits
    /// in, and the helpers that write the generated layout code.
    /// </summary>
    public abstract class Base
    {
        public string CssClass { get; set; }

        /// <summary>
        /// The list property whose record layout holds this element; null outside a list.
        /// </summary>
        public Property ParentProperty { get; set; }

        public bool IsInRecord => ParentProperty != null;

        /// <summary>
        /// Two spaces per indent level.
        /// </summary>
        public static string BuildIndent(int indent)
        {
            return new string(' ', indent * 2);
        }

        /// <summary>
        /// A quoted C# string literal, or null for a null string.
        /// </summary>
        public static string EscapeForCSharpString(string s)
        {
            return s == null ? "null" : s.EscapeForCSharpStringWithQuotes();
        }
    }
}
