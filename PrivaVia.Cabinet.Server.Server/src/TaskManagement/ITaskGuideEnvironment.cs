/*
 * Read-only view of a task guide's context: the guide itself and all guides, info fields, forms,
 * reference types, and identifier declarations split into used and all.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Collections;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public interface ITaskGuideEnvironment
    {
        TaskGuideDefinition Guide { get; }

        InfoFieldsDefinition AllInfoFields { get; }

        FormsDefinition Forms { get; }

        ICollection<TaskGuideDefinition> AllGuides { get; }

        /// <summary>
        /// recordScope is optional and null by default; case references come back as a
        /// BinaryStackHashSet of strings.
        /// </summary>
        BinaryStackHashSet<string> GetCaseReferences(string recordScope = null);

        IIdentifierDeclarations UsedIdentifierDeclarations { get; }
        IIdentifierDeclarations AllIdentifierDeclarations { get; }

        TaskManagementReferenceTypes ReferenceTypes { get; }
    }
}
