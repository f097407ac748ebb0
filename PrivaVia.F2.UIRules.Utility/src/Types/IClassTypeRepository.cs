/*
 * Contract for registering class type definitions by name, fetching one, and testing for one
 * without fetching.
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public interface IClassTypeRepository
    {
        void RegisterClassType(string name, IClassTypeDefinition classTypeDefinition);

        bool TryGetClassType(string name, out IClassTypeDefinition classTypeDefinition);

        bool HasClassType(string name);
    }
}
