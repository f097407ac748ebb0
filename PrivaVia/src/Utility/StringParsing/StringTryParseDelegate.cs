/*
 * TryParse style: returns a success flag and passes the parsed T out.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility.StringParsing
{
   public delegate bool StringTryParseDelegate<T>(string str, out T outValue);
}
