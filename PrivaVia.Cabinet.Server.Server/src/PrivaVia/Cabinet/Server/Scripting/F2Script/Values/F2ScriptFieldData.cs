/*
 * Gives scripts read and write access to a case's fields. Reads go straight to the case's
 * transformed calculation environment. Writes are only recorded in a private dictionary, so a
 * later read of the same field still returns the environment's value. ModifiedFields reports the
 * recorded writes, converted to UI-rules values, together with environment lists marked dirty.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Record;
using PrivaVia.Collections.Dictionary;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
    public class F2ScriptFieldData : IValueMemberAccess, IValueMemberAssign
    {
        public F2ScriptCase Case { get; }

        public bool IsWritable { get; }

        public F2ScriptFieldDataType Type { get; }

        ExpressionType IValue.Type => Type;

        ITypeMemberAccess IValueMemberAccess.Type => Type;

        ITypeMemberAssign IValueMemberAssign.Type => Type;

        private Dictionary<object, object> _modifiedFields = new Dictionary<object, object>();

        /// <summary>
        /// Builds a new decorator on every access. Stored values pass through
        /// F2ScriptValueToUIRulesValue, and the environment's dirty F2ScriptList entries are added
        /// as an extra scope. This lets lists changed in place show up without ever being assigned.
        /// </summary>
        public IReadOnlyDictionary<object, object> ModifiedFields => new ValueTransformerDictionaryDecorator<object, object, object>(_modifiedFields, F2ScriptValueConversion.F2ScriptValueToUIRulesValue)
            .AddScope(Case.TransformedCalculationEnvironment.Value
                .Where(kvp => kvp.Value is F2ScriptList l && l.IsDirty)
                .ToDictionary(kvp => kvp.Key as object, kvp => kvp.Value));

        public F2ScriptFieldData(F2ScriptCase scase, bool isWritable, bool isImported)
        {
            Case = scase;
            IsWritable = isWritable;
            // The type is built from the case's identifier declarations and the two flags, which
            // decide which members scripts may read or assign.
            Type = new F2ScriptFieldDataType(scase.TransformedIdentifierDeclarations.Value, isWritable, isImported);
        }

        public object AccessMember(string member)
        {
            return Case.TransformedCalculationEnvironment.Value[member];
        }

        public void AssignMember(string member, object value)
        {
            // Assigning the same member twice keeps only the last value.
            _modifiedFields[member] = value;
        }
    }
}
