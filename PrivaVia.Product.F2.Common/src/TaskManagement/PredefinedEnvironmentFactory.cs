/*
 * Extends the identity identifiers with the case id and task guide key, using the same two steps
 * as IdentityEnviromentFactory. DeclareIdentifiers registers the names and types.
 * AddPredefinedFields assigns the identity values first and then the case values through the
 * assigner.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public static class PredefinedEnvironmentFactory
    {
        public static void DeclareIdentifiers(IIdentifierDeclarations declarations)
        {
            IdentityEnviromentFactory.DeclareIdentifiers(declarations);

            // Checking PropertyMap first means repeated declarations skip names already present.
            if (!declarations.PropertyMap.ContainsKey("Builtin_CaseId"))
                declarations.DeclareProperty("Builtin_CaseId", "int");
            if (!declarations.PropertyMap.ContainsKey("Builtin_TaskGuideKey"))
                declarations.DeclareProperty("Builtin_TaskGuideKey", "string");
        }

        public static void AddPredefinedFields(F2Case f2case, System.Action<string, object> assigner)
        {
            // A null case passes null for both case values, and the identity fields are still
            // assigned.
            AddPredefinedFields(f2case?.NodeId, f2case?.TaskGuideKey, assigner);
        }

        public static void AddPredefinedFields(long? caseNodeId, string taskGuideKey, System.Action<string, object> assigner)
        {
            IdentityEnviromentFactory.AddIdentityFields(assigner);
            AddCaseFields(caseNodeId, taskGuideKey, assigner);
        }

        public static void AddCaseFields(long? caseNodeId, string taskGuideKey, System.Action<string, object> assigner)
        {
            assigner("Builtin_CaseId", caseNodeId);
            assigner("Builtin_TaskGuideKey", taskGuideKey);
        }

        /// <summary>
        /// Only the identity role list type is reported.
        /// </summary>
        public static IEnumerable<string> GetCustomTypeNames(HashSet<IdentifierReference> identifiers)
        {
            return IdentityEnviromentFactory.GetCustomTypeNames(identifiers);
        }
    }
}
