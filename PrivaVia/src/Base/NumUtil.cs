using System;
using System.Globalization;

namespace PrivaVia.Base
{
  public class NumUtil
  {
    /// <summary>
    /// Accepts any numeric form in invariant culture, such as "1,000", "1e3" or " 12 ", using
    /// Convert.ToString of the input.
    /// </summary>
    public static bool IsDouble(object expression)
    {
      return double.TryParse(Convert.ToString(expression), NumberStyles.Any,
        NumberFormatInfo.InvariantInfo, out _);
    }

   
    public static bool IsInt(object expression)
    {
      if (IsDouble(expression) == false)
        return false;

      double d = double.Parse(Convert.ToString(expression), NumberStyles.Any,
        NumberFormatInfo.InvariantInfo);

      // Round-trip through double to normalise the text; e.g. "1e3" becomes "1000".
      string str = d.ToString(NumberFormatInfo.InvariantInfo);

      // if it is "1.0" the type is double not int.
      if(str.IndexOf(".")>=0)
        return false;

      // exponent notation means the value is far outside the int range
      if(str.IndexOf("E")>=0)
        return false;

      char neg = char.Parse("-");
      bool isNegative = false;
      // The sign is stripped so only digits are counted against the 10-digit limit.
      if (str.ToCharArray()[0] == neg)
      {
        isNegative = true;
        str = str.TrimStart(neg);
      }

      // if the length is 10 then it can be int OR long.
      if (str.Length == 10)
      {
        //1000000000 (10)
        // 999999999 (9)
        if (str.StartsWith("1") || str.StartsWith("2"))
        {
          // -2147483648 (-2,147,483,648) ( 2,147,483,648)
          //  2147483647 (-2,147,483,648) ( 2,147,483,647)
          if (isNegative)
          {
            if (d >= int.MinValue) 
              return true;

          }
          else
          {
            if (d <= int.MaxValue) 
              return true;
          }
        }
      }

      // if the length is less than 10 then it is int
      if (str.Length < 10)
        return true;

      return false;
    }

    /// <summary>
    /// Null gives an empty string; otherwise invariant digits with no grouping.
    /// </summary>
    public static string IntToString(int? intToConvert)
    {
      if (intToConvert.HasValue)
      {
        return intToConvert.Value.ToString(CultureInfo.InvariantCulture);
      }
      else
      {
        return string.Empty;
      }
    }
  }
}
