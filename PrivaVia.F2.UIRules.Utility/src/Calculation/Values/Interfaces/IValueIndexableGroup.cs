/*
 * Runtime indexer overload set whose GetImplementation maps a signature, such as one chosen by
 * Type.FindBestOverload, to the indexer that runs it.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValueIndexableGroup : IValue
{
    new ITypeIndexableGroup Type { get; }
    IValueIndexable GetImplementation(ITypeIndexable selectedType);
}
