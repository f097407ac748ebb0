using Antlr4.StringTemplate;
using PrivaVia.StringUtility;
using System;
using System.Globalization;

namespace PrivaVia.Cabinet.Server.Server
{

  /// <summary>
  /// Supports the following format strings:
  /// "alpha" for alphabetical representation and 'Alpha' for alphabetical uppercase representation.
  /// "roman" for roman numeral representation and 'Roman' for uppercase roman numerals.
  /// </summary>
  /// <remarks>
  /// If not one of the format strings above, it uses the StringTemplate number renderer.
  /// </remarks>
  internal class StringTemplateIntRenderer : IAttributeRenderer
  {
    /// <summary>
    /// Used for every format string not handled below; it is never null after construction.
    /// </summary>
    private IAttributeRenderer baseRenderer;

    /// <summary>
    /// Creates a new StringTemplateIntRenderer using NumberRenderer as the base renderer.
    /// </summary>
    public StringTemplateIntRenderer() : this(null) { }

    /// <summary>
    /// Creates a new StringTemplateIntRenderer using the given renderer as the base renderer.
    /// </summary>
    /// <param name="baseRenderer">The IAttributeRenderer used as the base renderer if any </param>
    public StringTemplateIntRenderer(IAttributeRenderer baseRenderer)
    {
      this.baseRenderer = (baseRenderer == null) ? new NumberRenderer() : baseRenderer;
    }

    ///<summary>convert object to string using format as described here</summary>
    public string ToString(object obj, string formatString, CultureInfo culture)
    {

      // Returns an empty string for null, unlike the date renderer, which returns null.
      if (obj == null) return "";
      if (formatString == null) return obj.ToString();
      // An "i:" prefix is stripped so that "i:roman" behaves like "roman"; other formats with the
      // prefix reach the base renderer without it.
      if (formatString.StartsWith("i:")) formatString = formatString.Substring(2);
      if (formatString.Equals("alpha")) return this.ToAlpha(obj, false);
      if (formatString.Equals("Alpha")) return this.ToAlpha(obj, true);
      if (formatString.Equals("alpha0")) return this.ToAlpha0(obj, false);
      if (formatString.Equals("Alpha0")) return this.ToAlpha0(obj, true);
      if (formatString.Equals("roman")) return this.RomanConvert(obj, false);
      if (formatString.Equals("Roman")) return this.RomanConvert(obj, true);
      return this.baseRenderer.ToString(obj, formatString, culture);
    }

    /// <summary>
    /// Zero-based alphabetical numbering: the value is shifted by one before conversion, so 0 gives
    /// the first letter.
    /// </summary>
    private string ToAlpha0(object obj, bool isUpper)
    {
      if (obj is ulong)
      {
        var val = (ulong)obj;
        // ulong.MaxValue plus one would wrap to 0, so this value is rendered as plain digits
        // instead.
        if (val == ulong.MaxValue) return val.ToString();
        return AlphabeticalEnumerateConverter.ToAlpha(val + 1, isUpper);
      }
      else // obj will be interpreted as Int64
      {
        long val = Convert.ToInt64(obj);
        // long.MaxValue plus one would overflow a long. Under unchecked arithmetic the sum wraps
        // to long.MinValue, and casting that to ulong gives 2^63, which is the intended successor.
        if (val == long.MaxValue) return AlphabeticalEnumerateConverter.ToAlpha((ulong)(val + 1), isUpper);
        return AlphabeticalEnumerateConverter.ToAlpha(Convert.ToInt64(obj) + 1, isUpper);
      }
    }

    private string ToAlpha(object obj, bool isUpper)
    {
      if (obj is ulong)
      {
        var val = (ulong)obj;
        return AlphabeticalEnumerateConverter.ToAlpha(val, isUpper);
      }
      else // obj will be interpreted as Int64
      {
        return AlphabeticalEnumerateConverter.ToAlpha(Convert.ToInt64(obj), isUpper);
      }
    }

    private string RomanConvert(object obj, bool isUpper)
    {
      if (obj is ulong)
      {
        var val = (ulong)obj;
        // Values above int.MaxValue cannot be converted to roman numerals and are rendered as
        // plain digits.
        if (val > Int32.MaxValue) return obj.ToString();
        return this.RomanConvert((long)val, isUpper);
      }
      else // obj will be interpreted as Int64
        return this.RomanConvert(Convert.ToInt64(obj), isUpper);
    }

    private string RomanConvert(long value, bool isUpper)
    {
      // Negative values and values above int.MaxValue fall back to plain digits, as does any value
      // the converter rejects.
      if (value > int.MaxValue || value < 0) return value.ToString();
      string returnValue;
      if (RomanNumeralConverter.TryConvertToRoman((int)value, isUpper, out returnValue))
        return returnValue;
      return value.ToString();
    }

  }

}
