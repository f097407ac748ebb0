/*
 * Base contract for calculation types: each type exposes a name.
 */
namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface IType
{
    string Name { get; }
}
