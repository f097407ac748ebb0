/*
 * Contract for a named class type that carries its own method repository.
 */
using PrivaVia.F2.UIRules.Utility.Methods;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public interface IClassTypeDefinition
    {
        string Name { get; }

        MethodRepository Methods { get; }
    }
}
