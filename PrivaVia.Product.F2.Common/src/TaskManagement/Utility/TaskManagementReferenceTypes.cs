using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility;

/// <summary>
/// The reference types a task guide expression may use: "Case" always, "Forms" with the guide's
/// form keys as members, and "F2Case" with the members of the current case, if one is given.
/// </summary>
public class TaskManagementReferenceTypes : ReferenceTypeRepository
{
    public static readonly CaseReferenceType CaseReferenceType = new CaseReferenceType();

    public static TaskManagementReferenceTypes CaseOnly { get; } = new TaskManagementReferenceTypes(null);

    public ReferenceType FormContainerReferenceType { get; }

    public F2CaseReferenceType F2CaseReferenceType { get; }

    private readonly Dictionary<string, IReadOnlyDictionary<string, object>> _members = new Dictionary<string, IReadOnlyDictionary<string, object>>();

    public TaskManagementReferenceTypes(IEnumerable<string> formKeys, F2Case f2Case = null, bool useProgressCodeExternalIdAsDefault = false)
    {
        F2CaseReferenceType = f2Case == null ? new F2CaseReferenceType() : new F2CaseReferenceType(f2Case, useProgressCodeExternalIdAsDefault);
        RegisterReferenceType(CaseReferenceType.ReferenceTypeDefinition.Name, CaseReferenceType);
        if (formKeys != null)
        {
            var keys = formKeys.Distinct().ToList();
            FormContainerReferenceType = new ReferenceType(new FormContainerReferenceTypeDefinition(keys));
            RegisterReferenceType(TaskGuideConstants.FormNamespace, FormContainerReferenceType);
            _members[TaskGuideConstants.FormNamespace] = keys.ToDictionary(k => k, k => (object)k);
            RegisterReferenceType(TaskGuideConstants.CaseNamespace, F2CaseReferenceType);
            _members[TaskGuideConstants.CaseNamespace] = F2CaseReferenceType.Members;
        }
    }

    /// <summary>
    /// The values of the members of the named reference property ("Forms" or "F2Case").
    /// </summary>
    public bool TryGetReferenceMembers(string name, out IReadOnlyDictionary<string, object> members) => _members.TryGetValue(name, out members);
}
