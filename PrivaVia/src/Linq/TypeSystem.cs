/*
 * Finds a type's sequence element type by searching for an IEnumerable<T> it implements, returning
 * the type itself when none is found or it is string.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Linq
{
    public static class TypeSystem
    {
        /// <summary>
        /// int[] gives int, List&lt;int&gt; gives int, and int or string gives itself.
        /// </summary>
        public static Type GetElementType(Type seqType)
        {
            Type ienum = FindIEnumerable(seqType);
            if (ienum == null) return seqType;
            return ienum.GetGenericArguments()[0];
        }

        private static Type FindIEnumerable(Type seqType)
        {
            // string is excluded so it is treated as a scalar, not a sequence of char.
            if (seqType == null || seqType == typeof(string))
                return null;
            if (seqType.IsArray)
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            if (seqType.IsGenericType)
            {
                // Tries IEnumerable<Arg> for each generic argument; for Dictionary<K,V> neither
                // matches, and the interface search below finds IEnumerable<KeyValuePair<K,V>>.
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    var ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }
            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null) return ienum;
                }
            }
            // Base types are searched only when no interface matched, stopping before object.
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }
            return null;
        }
    }
}
