/*
 * Read-only access to related item action definitions, a list of case action definitions, and one
 * separate case action definition.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
    public interface IHaveItemActions
    {
        List<RelatedItemActionDefinition> RelatedItemActions { get; }
        List<CaseActionDefinition> CaseActions { get; }
        CaseActionDefinition CaseAction { get; }
    }
}
