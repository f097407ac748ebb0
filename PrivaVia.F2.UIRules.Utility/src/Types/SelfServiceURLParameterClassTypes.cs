/*
 * Registers the DateTime class type in a static dictionary. It exposes that dictionary as a new
 * ClassTypeRepository or as a new set of its names.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public static class SelfServiceURLParameterClassTypes
    {
        public static IClassTypeRepository BuildRepository() => new ClassTypeRepository(ClassTypeDefinitions);

        /// <summary>
        /// Returns a fresh set on each call, so changing it does not touch ClassTypeDefinitions.
        /// </summary>
        public static HashSet<string> GetClassTypeNames() => new HashSet<string>(ClassTypeDefinitions.Keys.ToArray());

        public static Dictionary<string, IClassTypeDefinition> ClassTypeDefinitions { get; } = new Dictionary<string, IClassTypeDefinition>
        {
            { "DateTime", new DateTimeClassType() }
        };
    }
}
