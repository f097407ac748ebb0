using System;
using System.Net.Mail;

namespace PrivaVia.Parsing
{
  /// <summary>
  /// Helpful extensions to simplifying parsing.
  /// </summary>
  public static class ParseExtensions
  {
    /// <summary>
    /// Tries to parse a string into a supplied type. If the string fails to parse into supplied type the operation will fail and return null.
    /// <code>string x = "1";
    /// int? y = x.TryParseStruct&lt;string, int&gt;(int.TryParse);
    /// </code>
    /// </summary>
    /// <typeparam name="T">Type to convert</typeparam>
    /// <param name="inValue"></param>
    /// <param name="parser">A parsing function that does not throw exceptions.</param>
    /// <returns></returns>
    public static U? TryParseStruct<T, U>(this T inValue, TryParseDelegate<T, U> parser) where U : struct
    {
      // A null return is the only failure signal, so a successful parse of "0" still gives 0
      // rather than null.
      U result;
      if (parser(inValue, out result))
        return result;
      return null;
    }

    /// <summary>
    /// Tries to parse a string into a supplied type. If the string fails to parse into supplied type the operation will fail and return null.
    /// <code>string x = "1";
    /// int? y = x.TryParseStruct&lt;string, int&gt;(int.Parse);
    /// </code>
    /// Uses <see cref="FormatException"/> by default.
    /// 
    /// </summary>
    /// <typeparam name="T">Type to convert</typeparam>
    /// <param name="inValue"></param>
    /// <param name="parser">A parsing function that throws <see cref="FormatException"/> on failure.</param>
    /// <returns></returns>
    public static U? TryParseStruct<T, U>(this T inValue, Func<T, U> parser) where U : struct
    {
      // Only FormatException becomes null; int.Parse on "99999999999" throws OverflowException,
      // which still reaches the caller.
      return TryParseStruct<T, U, FormatException>(inValue, parser);
    }

    /// <summary>
    /// Tries to parse a string into a supplied type. If the string fails to parse into supplied type the operation will fail and return null.
    /// </summary>
    /// <typeparam name="T">Type to convert</typeparam>
    /// <param name="inValue"></param>
    /// <param name="parser">A parsing function that does not throw exceptions.</param>
    /// <returns></returns>
    public static U TryParseObject<T, U>(this T inValue, TryParseDelegate<T, U> parser) where U : class
    {
      U result;
      // When U is a class, a parser that succeeds but outputs null cannot be told apart from a
      // failed parse.
      if (parser(inValue, out result))
        return result;
      return null;
    }

    /// <summary>
    /// Tries to parse a string into a supplied type. If the string fails to parse into supplied type the operation will fail and return null.
    /// Uses <see cref="FormatException"/> by default.
    /// </summary>
    /// <typeparam name="T">Type to convert</typeparam>
    /// <param name="inValue"></param>
    /// <param name="parser">A parsing function that throws <see cref="FormatException"/> on failure.</param>
    /// <returns></returns>
    public static U TryParseObject<T, U>(this T inValue, Func<T, U> parser) where U : class
    {
      return TryParseObject<T, U, FormatException>(inValue, parser);
    }

    /// <summary>
    /// Returns null when the parser throws TException; any other exception is not caught.
    /// </summary>
    public static U? TryParseStruct<T, U, TException>(this T inValue, Func<T, U> parser) where U : struct where TException : Exception
    {
      try { return parser(inValue); }
      catch (TException) { return null; }
    }

    /// <summary>
    /// Returns null only when the parser throws TException; every other exception propagates
    /// unchanged.
    /// </summary>
    public static U TryParseObject<T, U, TException>(this T inValue, Func<T, U> parser) where U : class where TException : Exception
    {
      try { return parser(inValue); }
      catch (TException) { return null; }
    }

    /// <summary>
    /// Tries to convert a string to a nullable integer, returns null if it fails.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static int? ParseNullableInt(this string s)
    {
      // A null input or out-of-range text such as "2147483648" gives null instead of throwing.
      return int.TryParse(s, out int result) ? result : (int?)null;
    }

    /// <summary>
    /// Tries to convert a string to a nullable long, returns null if it fails.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static long? ParseNullableLong(this string s)
    {
      // The same rule applies here, with the long range as the limit.
      return long.TryParse(s, out long result) ? result : (long?)null;
    }
  }
}
