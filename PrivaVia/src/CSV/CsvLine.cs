/*
 * Splits one CSV line into trimmed field strings with a regex and gives access to them by
 * zero-based column index. The default regex accepts comma or semicolon separators and
 * double-quoted fields. Optional getters return null for a missing or empty field, and required
 * getters turn that null into a CsvException that names the one-based column. Typed values go
 * through Convert.ChangeType with the line's format provider, after yes/ja/1 and no/nej/0 are
 * mapped to boolean strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaVia.Log;

namespace PrivaVia.CSV
{
  public class CsvLine
  {
		public string LineString;

    private List<string> _fields;
    private IFormatProvider _cultureProvider;
    private Regex _csvLineSplitRegexObject;
    private int? _lineNo;
    private string _quoteReplacementSequence;
    /// <summary>
    /// A field is either a quoted run of non-quote characters, with the quotes left out of the
    /// "field" group, or an unquoted run without comma, semicolon or quote. The field must start at
    /// line start or after a separator and end at a separator or line end, so a;"b c" yields "a"
    /// and "b c".
    /// </summary>
    private static readonly string _csvLineSplitRegexDefault = @"(?<=^|[,;])(((?:"")(?<field>[^""]*)(?:""))|((?<!"")(?<field>[^,;""]*)(?!"")))(?=[,;]|$)";

    public int FieldCount
    {
      get { return _fields.Count; }
    }

    public int? LineNo
    {
      get { return _lineNo; }
    }

    public IReadOnlyList<string> Fields
    {
      get { return this._fields; }
    }

    public CsvLine(string line, IFormatProvider cultureProvider, Regex csvLineSplitRegexObject = null, int? lineNo = null, string quoteReplacementSequence = null)
    {
			LineString = line;
      _cultureProvider = cultureProvider;
      _csvLineSplitRegexObject = csvLineSplitRegexObject ?? new Regex(_csvLineSplitRegexDefault);
      _lineNo = lineNo;
      _quoteReplacementSequence = quoteReplacementSequence;
			// Runs last, because SplitCSVLine reads the regex and the replacement sequence
			// assigned above.
			_fields = SplitCSVLine(line);
    }

    private List<string> SplitCSVLine(string line)
    {
      MatchCollection matcher = _csvLineSplitRegexObject.Matches(line);
      List<string> result = new List<string>(matcher.Count);

			foreach (Match m in matcher)
			{
        if (_quoteReplacementSequence == null)
          result.Add(m.Groups["field"].Value.Trim());
        else
        {
          // Each occurrence of the sequence in the trimmed field becomes one double quote; with
          // the sequence "" the field say ""hi"" becomes say "hi".
          string replaced = m.Groups["field"].Value.Trim().Replace(_quoteReplacementSequence, "\"");
          result.Add(replaced);

        }
			}

      return result;
    }

    public string GetRequiredString(int index)
    {
      // A field that is out of range or empty comes back as null here, and both cases are reported
      // as a missing value.
      var result = GetOptionalString(index);
      if (result == null)
        throw new CsvException("Værdi for kolonne {0} mangler", index + 1);
      return result;
    }

    public string GetOptionalString(int index)
    {
      // A negative or too-large index gives null instead of throwing.
      if (_fields.Count <= index || index < 0)
        return null;

      string result = _fields[index];
      // Fields were trimmed when the line was split, so a whitespace-only field also counts as
      // missing.
      if (string.IsNullOrEmpty(result))
        return null;

      return result;
    }

    /// <summary>
    /// Unlike GetOptionalString, an empty field is returned as "" and is not turned into null.
    /// </summary>
    public string GetOptionalStringRaw(int? index) 
    {
      if (index == null || _fields.Count <= index || index < 0)
        return null;

      return _fields[index.Value];
    }

    public T GetRequiredValue<T>(int index) where T : struct
    {
      var result = GetOptionalValue<T>(index);
      if (!result.HasValue)
        throw new CsvException("Værdi for kolonne {0} mangler", index + 1);
      return result.Value;
    }

    public T? GetOptionalValue<T>(int? index) where T : struct
    {
      if (index == null || _fields.Count <= index || index < 0)
        return null;

      string result = _fields[index.Value];
      if (string.IsNullOrEmpty(result))
        return null;

      // Every conversion failure, such as "abc" read as an int, is rethrown as a CsvException that
      // gives the one-based column number.
      try
      {
        return Parse<T>(result);
      }
      catch (Exception)
      {
				throw new CsvException("Kolonne {0} er formateret forkert", index == null ? null : index + 1);
      }
      
    }

    private T? Parse<T>(string input) where T : struct
    {
      if (string.IsNullOrEmpty(input))
        return null;

      PreParse(typeof(T), ref input);

      // Uses the line's format provider, so with a Danish culture "3,5" read as a double gives
      // 3.5.
      return (T)Convert.ChangeType(input, typeof(T), _cultureProvider);
    }

    private void PreParse(Type targetType, ref string input)
    {
      if (targetType == typeof(bool))
      {
        // Matching is done on lowercased input, so "JA" also becomes "True"; other text is left as
        // is for the bool conversion to accept or reject.
        switch (input.ToLower())
        {
          // Accepted boolean true values
          case "yes":
          case "ja":
          case "1":
            input = bool.TrueString;
            break;

          // Accepted boolean false values
          case "no":
          case "nej":
          case "0":
            input = bool.FalseString;
            break;
        }
      }
    }

    public int GetIndexOf(string fieldValue)
    {
      // Returns the first field that is exactly equal (ordinal, case-sensitive), or -1 when none
      // is.
      return _fields.FindIndex(s => s == fieldValue);
    }
  }
}
