/*
 * A read-only map from names to VarInstance values, adding a lookup by name and a listing of true
 * variant strings.
 */
namespace PrivaVia.Product.F2.Common.Variants;

using System.Collections.Generic;

public interface IVarScopeInstance : IReadOnlyDictionary<string, VarInstance>
{
    VarInstance GetVarInstance(string name);

    IEnumerable<string> GetTrueVariantStrings();
}
