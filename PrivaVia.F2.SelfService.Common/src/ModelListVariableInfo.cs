/*
 * A ModelVariableInfo for a list, adding property names and nested variables; both stay null until
 * assigned.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public class ModelListVariableInfo : ModelVariableInfo
    {
        public List<string> PropertyNames { get; set; }

        public List<ModelVariableInfo> Variables { get; set; }

        public ModelListVariableInfo(string name) : base(name)
        {
        }
    }
}
