/*
 * Runtime overload set of callables whose GetImplementation maps a signature, such as one chosen
 * by Type.FindBestOverload, to the callable for it.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces
{
    public interface IValueInvokableGroup : IValue
    {
        new ITypeInvokableGroup Type { get; }
        IValueInvokable GetImplementation(ITypeInvokable selectedType);
    }
}
