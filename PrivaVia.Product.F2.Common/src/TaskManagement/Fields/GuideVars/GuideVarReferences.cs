/*
 * Maps keys to scope declarations, each of which holds its own guide variables.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars
{
    public class GuideVarReferences
    {
        public IDictionary<string, ScopeDeclaration> Scopes { get; set; }
    }
}
