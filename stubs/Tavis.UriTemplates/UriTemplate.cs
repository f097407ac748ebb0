// A small replacement for Tavis.UriTemplates, written from the project's calls; the RFC 6570
// expansion is handed on to the Std.UriTemplate package.
using System.Collections.Generic;

namespace Tavis.UriTemplates
{
    /// <summary>An RFC 6570 URI template with the parameter values set so far.</summary>
    public class UriTemplate
    {
        private readonly string _template;
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public UriTemplate(string template)
        {
            _template = template;
        }

        /// <summary>Sets (or replaces) a parameter; a null value leaves the variable undefined.</summary>
        public void SetParameter(string name, object value)
        {
            _parameters[name] = value;
        }

        /// <summary>Expands the template with the parameters set, e.g. for binding a request to it.</summary>
        public string Resolve()
        {
            return Std.UriTemplate.Expand(_template, _parameters);
        }
    }
}
