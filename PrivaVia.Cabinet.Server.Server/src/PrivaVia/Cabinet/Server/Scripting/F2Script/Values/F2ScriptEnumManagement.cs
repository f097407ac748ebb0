/*
 * Exposes the case's enum definitions to scripts as a value whose members are reached by name
 * through AccessMember. The constructor copies each ScriptEnumManagement enum type into an
 * F2ScriptEnumType, with items as value and title pairs, and keys them by type name. "Code" gives
 * an invokable that turns its arguments into an enum reference. "Type" gives an invokable that
 * looks up one of the copied enum types by name. "EmptyValue" gives an enum value built from an
 * empty string.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ScriptEnumType = PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum.F2ScriptEnumType;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    public class F2ScriptEnumManagement : IValueMemberAccess
    {
        public F2ScriptEnumManagementType Type => F2ScriptTypes.EnumManagement;
        ExpressionType IValue.Type => Type;
        ITypeMemberAccess IValueMemberAccess.Type => Type;

        public IReadOnlyDictionary<string, F2ScriptEnumType> EnumTypes { get; }

        IReadOnlyDictionary<string, Member> Members { get; }

        public F2ScriptEnumManagement(ScriptEnumManagement em)
        {
            // A null source gives an empty dictionary, so any "Type" lookup then fails.
            // ToDictionary throws ArgumentException if two enum types share a name.
            EnumTypes = em == null
                ? new Dictionary<string, F2ScriptEnumType>()
                : em.EnumTypes.Select(et => new F2ScriptEnumType(et.Name, et.Items.Select(ei => new F2ScriptEnumItem(ei.Value, ei.Title)).ToList())).ToDictionary(et => et.Name);

            // Each entry pairs a script-visible member name with a lambda. Some lambdas capture
            // this, so both invokables share this instance's EnumTypes.
            Members = new Dictionary<string, Member>
            {
                ["Code"] = Member.Get(() => new CodeMethod(this)),
                ["Type"] = Member.Get(() => new TypeMethod(this)),
                ["EmptyValue"] = Member.Get(() => new F2ScriptEnumBase("")),
            };
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any name other than the three
        /// registered ones.
        /// </summary>
        public object AccessMember(string member) => Members[member].Getter();

        public class CodeMethod : IValueInvokable
        {
            public static StandardInvokableType Type = F2ScriptEnumManagementType.Code;

            public F2ScriptEnumManagement Self { get; }
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public CodeMethod(F2ScriptEnumManagement self)
            {
                Self = self;
            }

            public object Invoke(IReadOnlyList<object> args)
            {
                // Builds the reference from the converted arguments alone and never consults
                // EnumTypes.
                return new F2ScriptEnumReference(args.ConvertValues<string>());
            }
        }

        public class TypeMethod : IValueInvokable
        {
            public static StandardInvokableType Type = F2ScriptEnumManagementType.Type;

            public F2ScriptEnumManagement Self { get; }
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;

            public TypeMethod(F2ScriptEnumManagement self)
            {
                Self = self;
            }

            public object Invoke(IReadOnlyList<object> args)
            {
                // Looks the converted argument up in EnumTypes; an unknown type name throws
                // KeyNotFoundException.
                return Self.EnumTypes[args.ConvertValues<string>()];
            }
        }
    }
}
