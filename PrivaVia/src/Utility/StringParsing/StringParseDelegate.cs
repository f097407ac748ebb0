/*
 * Parses a string into a T and returns it.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility.StringParsing
{
   public delegate T StringParseDelegate<T>(string str);
}
