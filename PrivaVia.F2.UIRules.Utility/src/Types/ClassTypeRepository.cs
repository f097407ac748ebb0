/*
 * Name-keyed store of class type definitions, using the dictionary's default ordinal and
 * case-sensitive string comparison. The dictionary constructor copies the given entries, so later
 * changes to the source do not reach the repository. TryGetClassType gives null and false for
 * unknown names.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ClassTypeRepository : IClassTypeRepository
    {
        protected Dictionary<string, IClassTypeDefinition> ClassTypes { get; set; }

        public ClassTypeRepository()
        {
            ClassTypes = new Dictionary<string, IClassTypeDefinition>();
        }
        public ClassTypeRepository(IDictionary<string, IClassTypeDefinition> classtypes)
        {
            ClassTypes = new Dictionary<string, IClassTypeDefinition>(classtypes);
        }

        public void RegisterClassType(string name, IClassTypeDefinition classType)
        {
            // The indexer replaces an entry with the same name instead of throwing on the
            // duplicate.
            this.ClassTypes[name] = classType;
        }

        public bool TryGetClassType(string name, out IClassTypeDefinition classType)
        {
            if(ClassTypes.TryGetValue(name, out IClassTypeDefinition outClassType))
            {
                classType = outClassType;
                return true;
            }

            classType = null;
            return false;
        }

        public bool HasClassType(string name)
        {
            return ClassTypes.ContainsKey(name);
        }
    }
}
