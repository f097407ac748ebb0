/*
 * Holds one policy directive name with its list of values.
 */
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification
{
    public class ContentSecurityPolicy
    {
        public string Directive { get; set; }
        public List<string> Values { get; set; }
    }
}
