/*
 * Joins a sequence into comma-separated text. When TypeParsingUtility.IsTuple accepts the element
 * type, each element is written as "<v1; v2>" with ";" and "," doubled inside string values, while
 * other element types use their own ToString.
 */
using PrivaVia.Utility.Types;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrivaVia.Types;

public static class TypeParsingHelper
{
    public static string DefaultEnumerableToString<T>(IEnumerable<T> list)
    {
        return TypeParsingUtility.IsTuple(typeof(T))
            ? string.Join(", ", list.Select(DefaultEnumerableValueToString))
            : string.Join(", ", list);
    }

    private static string DefaultEnumerableValueToString<T>(T item)
    {
        StringBuilder sb = new StringBuilder();
        // An item that is not an ITuple yields an empty string.
        if (item is System.Runtime.CompilerServices.ITuple compilerTuple)
        {
            const string ValueDelimiter = "; ";

            sb.Append("<");
            for (int i = 0; i <= compilerTuple.Length - 1; i++)
            {
                if (compilerTuple[i] is string value)
                {
                    // Doubling keeps single delimiters distinct, so "a;b" becomes "a;;b".
                    // Non-string values are appended unescaped.
                    sb.Append(value.Replace(";", ";;").Replace(",", ",,"));
                }
                else
                {
                    sb.Append(compilerTuple[i]);
                }

                // The last value gets no delimiter, so (1, "x") gives "<1; x>".
                if (i < compilerTuple.Length - 1) sb.Append(ValueDelimiter);
            }

            sb.Append(">");
        }

        return sb.ToString();
    }
}
