/*
 * A namespace value for set types, bound to one SetType. NamespaceType and EmptyValue build new
 * objects on every access. EmptyValue is a SetValue over the set's Enumeration, and the base
 * AccessMember returns it for "EmptyValue".
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using SetType = PrivaVia.F2.UIRules.Utility.Types.SetType;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces
{
	public class F2ScriptSetNamespaceValue : F2ScriptValueNamespaceBase
    {
	    public SetType EnumSetType { get; }
	    public override F2ScriptTypeNamespaceBase NamespaceType => new F2ScriptSetNamespaceType(this.EnumSetType);
	    public override object EmptyValue => new F2.UIRules.Utility.Values.SetValue(this.EnumSetType.Enumeration);
        public F2ScriptSetNamespaceValue(SetType enumSetType)
        {
            this.EnumSetType = enumSetType;
        }
    }
}
