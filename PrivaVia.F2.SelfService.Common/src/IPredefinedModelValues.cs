/*
 * Read-only identity values: identity and display strings, claims as string pairs, and privileges
 * as string-to-object pairs. These lists allow repeated keys.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IPredefinedModelValues
    {
        string Identity_Identity { get; }
        string Identity_Display { get; }
        List<KeyValuePair<string, string>> Identity_Claims { get; }
        List<KeyValuePair<string, object>> Identity_Privileges { get; }
    }
}
