/*
 * Contract for registering method definitions by name and finding one by name, receiver type and
 * an unknown-type flag.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
    public interface IMethodRepository
    {
        void RegisterMethod(string name, MethodBaseDefinition definition);

        bool TryGetMethod(string name, ExpressionType thisType, bool acceptUnknownTypeMatches, out MethodBaseDefinition definition);
    }
}
