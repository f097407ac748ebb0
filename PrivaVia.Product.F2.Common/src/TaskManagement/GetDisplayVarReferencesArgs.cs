/*
 * Builds the record scope used for display variable references. Each Push method looks up a record
 * type definition in the fields definition, by list name, list type name or record type name. It
 * then returns a new instance whose scope has that type appended at the end, leaving the current
 * instance unchanged. GetGlobalScope returns an instance with an empty scope. CreateDisplayPair
 * pairs the current scope with a variable name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetDisplayVarReferencesArgs
    {
        private InfoFieldsDefinition Fields { get; }
        private IEnumerable<RecordTypeDefinition> RecordScope { get; }

        public GetDisplayVarReferencesArgs(InfoFieldsDefinition fields, IEnumerable<RecordTypeDefinition> recordScope)
        {
            Fields = fields;
            RecordScope = recordScope;
        }

        /// <summary>
        /// Expands the context to include an extension list. Default scope is the record scope of the case fields itself.
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        public GetDisplayVarReferencesArgs PushList(string listName)
        {
            var rec = Fields.GetRecordTypeFromListName(listName, true);
            return PushRecordScope(rec);
        }

        public GetDisplayVarReferencesArgs PushListTypeName(string listTypeName)
        {
            var rec = Fields.GetRecordTypeFromListTypeName(listTypeName, true);
            return PushRecordScope(rec);
        }

        public GetDisplayVarReferencesArgs PushRecordTypeName(string recordTypeName)
        {
            var rec = Fields.GetRecordTypeFromRecordName(recordTypeName, true);
            return PushRecordScope(rec);
        }

        /// <summary>
        /// Every lookup-based Push ends here, so all three share the same append behaviour.
        /// </summary>
        public GetDisplayVarReferencesArgs PushRecordScope(RecordTypeDefinition recordType)
        {
            // Append makes a new sequence rather than changing this one. Pushing A and then B
            // gives the scope [A, B], and two pushes from the same instance produce separate
            // sibling scopes.
            return new GetDisplayVarReferencesArgs(Fields, RecordScope.Append(recordType));
        }

        public GetDisplayVarReferencesArgs GetGlobalScope()
        {
            // Keeps the same fields definition but drops every pushed record type.
            return new GetDisplayVarReferencesArgs(Fields, new RecordTypeDefinition[0]);
        }

        /// <summary>
        /// The tuple carries the scope as it stands now, so later pushes on this instance do not
        /// change pairs that were already created.
        /// </summary>
        public Tuple<IEnumerable<RecordTypeDefinition>, string>
            CreateDisplayPair(string var) => Tuple.Create(RecordScope, var);
    }
}
