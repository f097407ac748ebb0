/*
 * Holds one enumeration option's value and display title, copied from an EnumerationItemDefinition
 * by OfEnumerationItemDefinition.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptEnumItem
    {
        public string Value { get; }
        public string Title { get; }

        public ScriptEnumItem(string value, string title)
        {
            Value = value;
            Title = title;
        }

        public static ScriptEnumItem OfEnumerationItemDefinition(EnumerationItemDefinition eid)
        {
            return new ScriptEnumItem(eid.Value, eid.Title);
        }
    }
}
