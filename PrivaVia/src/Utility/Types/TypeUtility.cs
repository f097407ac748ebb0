using System;
using System.Linq;

namespace PrivaVia.Utility.Types
{
    public static class TypeUtility
    {
        /// <summary>
        /// The closed form of genericTypeDefinition (e.g. Dictionary&lt;,&gt;) that type is or
        /// derives from or implements, e.g. Dictionary&lt;string, int&gt; for a subclass of it;
        /// null when there is none.
        /// </summary>
        public static Type GetAssignableGenericType(Type type, Type genericTypeDefinition)
        {
            if (genericTypeDefinition.IsInterface)
                return type.GetInterfaces().Concat(new[] { type })
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericTypeDefinition);
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDefinition)
                    return t;
            }
            return null;
        }

        public static bool IsAssignableToGenericType(Type type, Type genericTypeDefinition)
        {
            return GetAssignableGenericType(type, genericTypeDefinition) != null;
        }
    }
}
