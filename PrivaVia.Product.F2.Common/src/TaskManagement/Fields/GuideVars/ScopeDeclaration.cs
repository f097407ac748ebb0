/*
 * Names a scope and maps keys to the guide variables declared in it; the GlobalScope constant
 * gives the name of the global scope.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars
{
    public class ScopeDeclaration
    {
        public const string GlobalScope = "";

        public string Name { get; set; }

        public IDictionary<string, GuideVarReference> GuideVars { get; set; }
    }
}
