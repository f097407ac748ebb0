/*
 * Keeps the built-in class types DateTime, TimeSpan and Math in one static dictionary, from which
 * repositories and name sets are built.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public static class StandardClassTypes
    {
        #region Constructors

        /// <summary>
        /// Each call creates a new repository over the same shared dictionary and definition
        /// instances.
        /// </summary>
        public static IClassTypeRepository BuildRepository() 
            => new ClassTypeRepository(ClassTypeDefinitions);

        /// <summary>
        /// Returns a new set on each call, so callers may modify it without touching the
        /// dictionary.
        /// </summary>
        public static HashSet<string> GetClassTypeNames() 
            => new HashSet<string>(ClassTypeDefinitions.Keys.ToArray());

        /// <summary>
        /// The dictionary is mutable and static, so any entry added here also appears in later
        /// GetClassTypeNames results.
        /// </summary>
        public static Dictionary<string, IClassTypeDefinition> ClassTypeDefinitions { get; } = new()
        {
            ["DateTime"] = new DateTimeClassType(),
            ["TimeSpan"] = new TimeSpanClassType(),
            ["Math"] = new MathClassType()
        };

        #endregion
    }
}
