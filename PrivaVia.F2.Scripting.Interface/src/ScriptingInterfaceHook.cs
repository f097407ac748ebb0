/*
 * Holds no state or behaviour, only a public parameterless constructor that does nothing.
 */
using PrivaVia.F2.Scripting.Interface.Lists;
using PrivaVia.F2.Scripting.Interface.Lists.Actions;
using PrivaVia.F2.Scripting.Interface.Values;

namespace PrivaVia.F2.Scripting.Interface
{
    public class ScriptingInterfaceHook
    {
        public ScriptingInterfaceHook()
        {
        }
    }
}
