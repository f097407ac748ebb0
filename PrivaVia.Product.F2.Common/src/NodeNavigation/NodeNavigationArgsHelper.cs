/*
 * Parses a relative navigation URL into path segments and query name/value pairs, then wraps them
 * with a caller-supplied window object in NodeNavigationArgs. GetGroups does the regex match, and
 * GetArgs turns the captures into arrays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.Product.F2.Common.NodeNavigation
{
    public static class NodeNavigationArgsHelper
    {
        private static void GetGroups(string url, out System.Text.RegularExpressions.Group pathGroup, out System.Text.RegularExpressions.Group varGroup, out System.Text.RegularExpressions.Group valueGroup)
        {
            varGroup = pathGroup = valueGroup = null;

            if (!string.IsNullOrEmpty(url))
            {
                // Repeated named groups record every segment and pair in Captures. For
                // "cases/123?tab=docs&mode=edit", path captures "cases" and "123", var captures
                // "tab" and "mode", and value captures "docs" and "edit". A leading slash, a name
                // without a value, or any other mismatch fails the whole match and leaves all
                // groups null.
                var pathVarRegex = new Regex(@"^((?<path>[^/?]+)/?)+(\?((?<var>[^&=]+)[=](?<value>[^&=]+)[&]?)*)?$");
                var match = pathVarRegex.Match(url);

                if (match.Success)
                {
                    pathGroup = match.Groups["path"];
                    varGroup = match.Groups["var"];
                    valueGroup = match.Groups["value"];
                }
            }
        }

        public static NodeNavigationArgs GetArgs(string url, object window)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            NodeNavigationArgs args = null;

            System.Text.RegularExpressions.Group pathGroup, varGroup, valueGroup;
            GetGroups(url, out pathGroup, out varGroup, out valueGroup);

            // Without a successful match pathGroup is null, so the method returns null.
            if (pathGroup?.Captures?.Count > 0)
            {
                var paths = pathGroup.Captures.Cast<Capture>().Select(c => c.Value).ToArray();

                var varCount = varGroup?.Captures?.Count ?? 0;
                var vars = new KeyValuePair<string, string>[varCount];
                for (var i = 0; i < varCount; i++)
                {
                    vars[i] = new KeyValuePair<string, string>(varGroup.Captures[i].Value, i < valueGroup.Captures.Count ? valueGroup.Captures[i].Value : "");
                }

                args = new NodeNavigationArgs(paths, vars, window);
            }

            return args;
        }
    }
}
