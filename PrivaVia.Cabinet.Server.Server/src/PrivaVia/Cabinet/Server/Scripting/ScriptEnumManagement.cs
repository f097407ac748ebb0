/*
 * Gives scripts the enumeration types defined in a case's info fields, and converts each one to a
 * ScriptEnumType only on the first read of EnumTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Values;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Linq;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptEnumManagement
    {
        private Lazy<IReadOnlyCollection<ScriptEnumType>> _enumTypes { get; }
        public IReadOnlyCollection<ScriptEnumType> EnumTypes => _enumTypes.Value;

        public ScriptEnumManagement(IValue<InfoFieldsDefinition> infoFields)
        {
            // The field definitions are not read until EnumTypes is first used; the ?. lets a null
            // definition through here, and the result is cached for later reads.
            _enumTypes = Lazy.New(() =>
            {
                var enumTypes = infoFields.Value
                    ?.GetEnumerationTypes();
                return enumTypes.DefaultEmpty()
                    .Select(ScriptEnumType.OfEnumerationTypeDefinition)
                    .ToReadOnlyCollection();
            });
        }
    }
}
