/*
 * Holds one extension process assembly name, fixed at construction because the setter is private.
 */
namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification
{
    public class ExtensionProcessAssembly
    {
        public string Name { get; private set; }
        
        public ExtensionProcessAssembly(string name)
        {
            Name = name;
        }
    }
}
