/*
 * Combines any number of values into one hash with a multiply-then-xor step per value, so argument
 * order matters. Null arguments and null elements are skipped. Any IEnumerable argument, strings
 * included, contributes its elements one by one rather than its own hash.
 */
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.Utility;

public class HashCodeHelper
{
    public static int CalculateHash(params object[] args)
    {
        int hash = -2128831035;
        foreach (object obj in args)
        {
            if (obj == null)
                continue;

            var enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                var enumerator = enumerable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current != null)
                    {
                        hash = unchecked(hash * 16777619 ^ enumerator.Current.GetHashCode());
                    }
                }
            }
            else
                hash = unchecked(hash * 16777619 ^ obj.GetHashCode());
        }
        return hash;
    }
}
