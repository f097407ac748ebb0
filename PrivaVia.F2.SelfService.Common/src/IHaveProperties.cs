/*
 * Exposes every property name as an array, plus a HashSet of names for quick membership checks.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IHaveProperties
    {
        string[] AllProperties { get; }
        HashSet<string> SetValueProperties { get; }
    }
}
