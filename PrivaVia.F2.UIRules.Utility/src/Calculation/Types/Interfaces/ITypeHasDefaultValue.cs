/*
 * Calculation type that also supplies a default value, which may be null.
 */
namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeHasDefaultValue : IType
{
    object? DefaultValue { get; }
}
