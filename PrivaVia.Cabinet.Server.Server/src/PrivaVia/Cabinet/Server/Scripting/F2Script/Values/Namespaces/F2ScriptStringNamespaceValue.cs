/*
 * A namespace value for strings: its type is a new F2ScriptStringNamespaceType on each access, and
 * its EmptyValue is null, so scripts reading EmptyValue get null.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces
{
    public class F2ScriptStringNamespaceValue : F2ScriptValueNamespaceBase
    {
        public override F2ScriptTypeNamespaceBase NamespaceType => new F2ScriptStringNamespaceType();
        public override object EmptyValue => null;
    }
}
