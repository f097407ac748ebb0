/*
 * Generates the C# source of a serializable class for a set over an enumeration. The class has one
 * bool property per enumeration item, and its GetSelectedItems override yields the value of each
 * set item in the enumeration's item order. Item values become identifiers with an @ prefix, so a
 * value that is a C# keyword still compiles. Titles are escaped as string literals for the
 * DisplayName attributes.
 */
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Types
{
    public class SetType : PrivaVia.F2.UIRules.Utility.Types.SetType, IExtensionType
    {
        public SetType(string name, EnumerationType enumeration) : base(name, enumeration)
        {
        }

        /// <summary>
        /// The class that a set property holds: one bool per enumeration item, with its title as
        /// display name.
        /// </summary>
        public string CreateTypeDefinitionCode(IExtensionIdentifierInfo identifierInfo, string extensionName)
            => "\r\n    [Serializable]\r\n    public class @" + Name + " : EnumerationSetBase\r\n    {" +
               string.Concat(Enumeration.Items.Select(i => "\r\n      [DisplayName(" + Layouts.Base.EscapeForCSharpString(i.Title) + ")]\r\n      public bool @" + i.Value + " { get; set; }")) +
               "\r\n\r\n      public override IEnumerable<string> GetSelectedItems()\r\n      {" +
               string.Concat(Enumeration.Items.Select(i => "\r\n        if (@" + i.Value + ") yield return \"" + i.Value + "\";")) +
               "\r\n        yield break;\r\n      }\r\n    }\r\n";
    }
}
