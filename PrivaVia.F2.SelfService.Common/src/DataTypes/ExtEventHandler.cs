/*
 * Holds a handler name and trigger name, set at construction or by subclasses, and renders them as
 * C# source for a new ExtEventHandler call, with each value escaped and double-quoted.
 */
using PrivaVia.StringUtility;

namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public class ExtEventHandler
    {
        public string Name { get; protected set; }
        public string TriggerName { get; protected set; }

        public ExtEventHandler(string name, string triggerName)
        {
            Name = name;
            TriggerName = triggerName;
        }

        public string GenerateConstructorCode()
        {
            return "new ExtEventHandler(\"" + PrivaVia.StringUtility.Utility.EscapeForCSharpString(Name) + "\", \"" + PrivaVia.StringUtility.Utility.EscapeForCSharpString(TriggerName) + "\")";
        }
    }
}
