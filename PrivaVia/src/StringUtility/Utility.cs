/*
 * Provides static string helpers used across the program: checks and cleanup for path characters,
 * joining and splitting, a template merger, CSV and HTML table dumps, escaping for JavaScript, C#,
 * CSV and command lines, random strings, and validators for e-mail, phone, URL and CPR-format
 * numbers. Most methods work on their arguments alone. The shared state is limited to two lazily
 * built caches (invalid path characters and the merge regex), a few static character and prefix
 * tables, the merge group indices and the `_` localizer delegate that produces user-facing
 * messages. MergeText creates a MergeMatchEvaluator for each call, and its Replace reads values
 * from a hashtable, data row, dictionary or any other object. Some validators read
 * AppSettingsProvider overrides on every call, so their results follow the current configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using EmailValidation;

namespace PrivaVia.StringUtility
{
	public static class Utility
	{
		#region Paths

	    /// <summary>
	    /// Cache behind InvalidPathChars; it stays null until the property is first read and is
	    /// then filled once.
	    /// </summary>
	    private static string _InvalidPathChars = null;

	    /// <summary>
	    /// Takes length characters from start, then cuts at the last space in that piece, which
	    /// drops everything from that space on. Example: ("hello big world", 0, 9) takes "hello
	    /// big", whose last space is at 5, and returns "hello". A piece without spaces is returned
	    /// whole, and when start + length runs past the end the input comes back unchanged.
	    /// </summary>
	    public static string SubstringWord(string s, int start, int length)
	    {
	        if (start + length > s.Length) return s;

	        var res = s.Substring(start, length);

	        return res.IndexOf(" ") != -1 ? res.Substring(0, res.LastIndexOf(" ")) : res;
	    }

		/// <summary>
		/// Scans each character after the path root against InvalidPathChars and returns false on
		/// the first hit. A path that is only a root leaves nothing to scan and passes.
		/// </summary>
		public static bool IsValidPath(string path)
		{
			// Check that the path isn't rooted before we check for invalid filesystem characters. The rooted part of the path would always fail otherwise.
			if (Path.IsPathRooted(path))
				path = path.Remove(0, Path.GetPathRoot(path).Length);

			foreach (char c in path)
			{
				if (InvalidPathChars.IndexOf(c) != -1)
				{
					return false;
				}
			}
			return true;
		}

        /// <summary>
        /// Returns the earliest position in left from which the rest of left is a prefix of right,
        /// that is, where the end of left overlaps the start of right. Null or empty input, or no
        /// overlap, gives -1. Candidates are the occurrences of right's first character, tried from
        /// left to right, so the first hit is the longest overlap. Example: left "abcab", right
        /// "abx": start 0 with tail "abcab" fails, start 3 with tail "ab" matches, and the result
        /// is 3.
        /// </summary>
        public static int IndexOfLargestOverlap(string left, string right)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                return -1;
            }

            char ch0 = right[0];
            int i = 0;
            while (i < left.Length)
            {
                int start = left.IndexOf(ch0, i);
                if (start < 0)
                {
                    return -1;
                }

                string o = left.Substring(start);

                if (right.StartsWith(o))
                {
                    return start;
                }

                // Resumes the search one past the failed candidate, so each occurrence of the
                // first character is tried once and the loop always moves forward.
                i = start + 1;
            }

            return -1;
        }

		/// <summary>
		/// Checks every character, root included, against InvalidPathChars and reports the first
		/// offending character through invalidChar. When the path passes, invalidChar is left as a
		/// space.
		/// </summary>
		public static bool IsValidPath(string path, out char invalidChar)
		{
			invalidChar = ' ';

			foreach (char c in path)
			{
				if (InvalidPathChars.IndexOf(c) != -1)
				{
					invalidChar = c;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces each character found in InvalidPathChars with an underscore, so the length is
		/// kept: "a:b?" becomes "a_b_". When the result is empty or only whitespace, the localized
		/// text for "Emptyname" is returned instead.
		/// </summary>
		public static string FixPath(string input)
		{
			StringBuilder result = new StringBuilder(input.Length);
			string invalidCharReplacement = "_";

			foreach (char c in input)
			{
				if (InvalidPathChars.IndexOf(c) != -1)
					result.Append(invalidCharReplacement);
				else
					result.Append(c);
			}

            if (string.IsNullOrWhiteSpace(result.ToString()))
                return _("Emptyname");

			return result.ToString();
		}

		/// <summary>
		/// Compares both paths after CleanPath and lower-casing, so "\Dir\\Sub\" and "dir\sub"
		/// count as equal. Forward slashes are compared as they are.
		/// </summary>
		public static bool PathEqual(string path1, string path2)
		{
			return CleanPath(path1).ToLower() == CleanPath(path2).ToLower();
		}

		/// <summary>
		/// Trims spaces and backslashes from both ends, then collapses each run of backslashes to
		/// one. The replace is repeated because a single pass turns three backslashes into two, not
		/// one.
		/// </summary>
		public static string CleanPath(string path)
		{
			path = path.Trim(new char[] { ' ', '\\' });

			while (path.IndexOf(@"\\") != -1)
			{
				path = path.Replace(@"\\", @"\");
			}

			return path;
		}

        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports for the current
        /// platform. Null input is returned as null.
        /// </summary>
        public static string SanitizeFilename(string filename)
        {
            if (filename != null)
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    filename = filename.Replace(c.ToString(), "");
                }
            }
            return filename;
        }

		#endregion

		/// <summary>
		/// Built on first read from the platform's invalid path characters plus six extra
		/// characters (/ : * ? ¤ %) and cached in _InvalidPathChars. Because of the extras,
		/// separators and drive colons are rejected too, which is why IsValidPath strips the root
		/// before checking.
		/// </summary>
		public static string InvalidPathChars
		{
			get
			{
				if (_InvalidPathChars == null)
				{
					_InvalidPathChars = "";
					foreach (char c in Path.GetInvalidPathChars())
						_InvalidPathChars += c.ToString();
					_InvalidPathChars += "/";
					_InvalidPathChars += ":";
					_InvalidPathChars += "*";
					_InvalidPathChars += "?";
					_InvalidPathChars += "¤";
					_InvalidPathChars += "%";
				}
				return _InvalidPathChars;
			}
		}

		/// <summary>
		/// Cache behind VisibleInvalidPathChars; it stays null until the first read.
		/// </summary>
		private static string _VisibleInvalidPathChars = null;

		/// <summary>
		/// Keeps only the characters of InvalidPathChars with a code above 32, which drops any
		/// control characters, so the list can be shown to a user. The result is cached after the
		/// first read.
		/// </summary>
		public static string VisibleInvalidPathChars
		{
			get
			{
				if (_VisibleInvalidPathChars == null)
				{
					_VisibleInvalidPathChars = "";
					foreach (char c in InvalidPathChars)
						if (c > (char)32)
							_VisibleInvalidPathChars += c.ToString();
				}
				return _VisibleInvalidPathChars;
			}
		}

        /// <summary>
        /// Joins the string form of each input that is non-null and has non-empty text. The
        /// separator goes between kept inputs, the prefix before the first and the suffix after the
        /// last. If nothing qualifies, the result is empty, with neither prefix nor suffix.
        /// Example: ("(", ")", ", ", "a", null, "", "b") gives "(a, b)".
        /// </summary>
        public static string SmartJoin(string prefix, string suffix, string separator, params object[] inputs)
        {
            var res = new StringBuilder();

            foreach (var x in inputs)
            {
                if (x != null && !string.IsNullOrEmpty(x.ToString()))
                {
                    if (res.Length == 0)
                        res.Append(prefix);
                    else
                        res.Append(separator);

                    res.Append(x.ToString());
                }
            }

            if (res.Length > 0)
                res.Append(suffix);

            return res.ToString();
        }

        /// <summary>
        /// Same as SmartJoin for any non-generic sequence; its elements are boxed to objects first.
        /// </summary>
        public static string SmartJoinList(string prefix, string suffix, string separator, IEnumerable inputs)
        {
            return SmartJoin(prefix, suffix, separator, inputs.Cast<object>().ToArray());
        }

        /// <summary>
        /// Treats even positions as values and odd positions as separators. A value is appended
        /// whenever it is non-null. A separator is appended only when text has already been written
        /// and the next value is non-null with non-empty text. Example: ("a", "-", null, "-", "b"):
        /// the first "-" is skipped because the next value is null, and the result is "a-b". A null
        /// separator is skipped like any null.
        /// </summary>
        public static string SmartConcat(params object[] input)
        {
            var res = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == null) continue;

                // IEEERemainder(i, 2) is 0 for even i and +1 or -1 for odd i, so this is true
                // exactly at odd positions.
                var isSeparator = Math.IEEERemainder(i, 2) != 0;

                if (!isSeparator)
                {
                    res.Append(input[i].ToString());
                }
                else
                {
                    if (res.Length > 0 && i + 1 < input.Length && input[i + 1] != null && input[i + 1].ToString() != string.Empty)
                        res.Append(input[i].ToString());
                }
            }

            return res.ToString();
        }

        /// <summary>
        /// Inserts mark every interval characters, counted from the right end. It works from the
        /// end toward the start, so earlier insert positions are not shifted by marks already
        /// added. Example: ("1234567", ".", 3) inserts at 4 and then at 1, giving "1.234.567". The
        /// loop stops before position 0, so no mark ever leads the result.
        /// </summary>
        public static string InsertGroupMarks(string input, string mark, int interval)
        {
            StringBuilder strBuilder = new StringBuilder(input);

            for (int i = input.Length - interval; i > 0; i -= interval)
            {
                strBuilder.Insert(i, mark);
            }

            return strBuilder.ToString();
        }

		public static string Join(string separator, IEnumerable collection) { return Join(separator, collection, null); }

		public static string Join(string separator, IEnumerable collection, string[] ignoredKeys)
        {
            return Join(separator, collection, ignoredKeys, null);
        }

		/// <summary>
		/// Appends the ToString of each non-null element, with the separator between kept elements
		/// and the prefix before each one. Elements whose text exactly equals an entry of
		/// ignoredKeys (case-sensitive) are skipped. A null collection gives an empty string.
		/// Example: separator ",", prefix "#", items {1, null, 2} gives "#1,#2".
		/// </summary>
		public static string Join(string separator, IEnumerable collection, string[] ignoredKeys, string prefix)
		{
			if (collection == null)
				return "";

			var res = new StringBuilder();
			// isfirst is cleared only after an element is kept, so null or ignored elements at the
			// start never produce a leading separator.
			bool isfirst = true;
			IEnumerator enm = collection.GetEnumerator();

			while (enm.MoveNext())
			{
			    if (enm.Current == null)
			        continue;

			    bool skip = false;
			    if (ignoredKeys != null)
			    {
			        foreach (string s in ignoredKeys)
			            if (enm.Current.ToString() == s) skip = true;
			    }

			    if (skip)
			        continue;

			    if (!isfirst)
			        res.Append(separator);

			    isfirst = false;

			    if (!string.IsNullOrEmpty(prefix))
			        res.Append(prefix);

			    res.Append(enm.Current.ToString());
			}

			return res.ToString();
		}

		/// <summary>
		/// Check if a string contains a numeric value.
		/// </summary>
		/// <param name="strVal">the string to check for a number</param>
		/// <returns>true if string is a number</returns>
		public static bool IsNumeric(string strVal)
		{
			// Accepts any non-empty string whose characters are all digits, '.' or '-', with no
			// check on how many dots or minus signs there are or where they sit. char.IsDigit also
			// accepts non-ASCII decimal digits.
			if (string.IsNullOrEmpty(strVal))
				return false;

			bool bolValid = true;
			int intLength = strVal.Length;

			for (int i = 0; i < intLength; i++)
			{
				// bolValid can only go from true to false, so the loop ends at the first rejected
				// character.
				if (!bolValid)
				{
					break;
				}
				if (!char.IsDigit(strVal[i]))
				{
					bolValid &= (strVal[i].Equals('.') || strVal[i].Equals('-'));
				}
			}

			return bolValid;
		}

		/// <summary>
		/// Check if a string contains a numeric value.
		/// Only integer numeric is checked: '1' => true, '7.5' => false, '-5' => true.
		/// </summary>
		/// <param name="strVal">the string to check for a number</param>
		/// <returns>true if string is an integer number</returns>
		public static bool IsInteger(string strVal)
		{
			// Null and empty give false. Otherwise every character must be a digit or '-', and the
			// position of the minus is not checked.
			if (strVal == null) return false;

			int intLength = strVal.Length;
			if (intLength == 0) return false;

			bool bolValid = true;

			for (int i = 0; i < intLength; i++)
			{
				if (!bolValid)
				{
					break;
				}
				if (!char.IsDigit(strVal[i]))
				{
					// only allow minus
					bolValid &= strVal[i].Equals('-');
				}
			}

			return bolValid;
		}

		/// <summary>
		/// Left-pads the ToString of obj with zeros to at least length characters; longer text is
		/// kept whole. Example: (42, 5) gives "00042".
		/// </summary>
		public static string PadWithZeros(object obj, int length)
		{
			return obj.ToString().PadLeft(length, '0');
		}

		/// <summary>
		/// removes all double spaces from a string.
		/// </summary>
		/// <param name="s">text to remove spaces from</param>
		/// <returns>text without double spaces</returns>
		public static string RemoveExtraSpaces(string s)
		{
			// Collapses each run of two or more space characters (tabs are not included) into one
			// space, then trims all whitespace from both ends. Example: "  a   b " gives "a b".
			Regex doubleSpaces = new Regex(@" {2,}", RegexOptions.Compiled);

			return doubleSpaces.Replace(s, " ").Trim();
		}

        /// <summary>
        /// Sizes under 1024 show as 0 for zero and 1 otherwise. Larger sizes are whole kilobytes
        /// from integer division, formatted with the current culture's "n" format. The Replace then
        /// drops a ",00" decimal part as written by cultures with a comma decimal separator.
        /// Example: 5000 bytes gives 5000 / 1024 = 4, shown as "4 kB".
        /// </summary>
        public static string Bytes2KBString(long lSize)
        {
            var strReturn = "";
            var numberFormatInfo = new NumberFormatInfo();
            long intSize;

            if (lSize < 1024)
            {
                if (lSize == 0)
                    strReturn = "0";
                else
                    strReturn = "1";
            }
            else
            {
                intSize = lSize / 1024;

                strReturn = intSize.ToString("n");
                strReturn = strReturn.Replace(",00", "");
            }
            return strReturn + " kB";
        }

        private class Range
        {
            public int a;
            public int b;
            public string text;
            public Range(int a, int b, string text)
            {
                this.a = a;
                this.b = b;
                this.text = text;
            }
        }

		#region Merging

      /// <summary>
      /// Holds the value source and output options for one MergeText call. Its Replace method is
      /// the MatchEvaluator that turns each $...$ match into text.
      /// </summary>
      private class MergeMatchEvaluator
      {

          /// <summary>
          /// Either a copy of a Hashtable with lower-cased keys, or the caller's object as given.
          /// </summary>
          object Values;
          bool DoHtmlEscape;
          bool DoUrlEscape;
          bool UnknownValuesAsBlank;
          string DefaultDateFormat;

          public MergeMatchEvaluator(object values, bool doHtmlEscape, bool doUrlEscape, bool unknownValuesAsBlank = false, string defaultDateFormat = null)
          {
              // Hashtable keys are copied under lower-cased string keys so Replace can look them
              // up by the lower-cased field name. Keys that are not strings are dropped. When keys
              // differ only in case, the first one enumerated wins.
              if (values is Hashtable)
              { //Case-insensitive hashtable needed.
                  this.Values = new Hashtable();
                  foreach (object key in ((Hashtable)values).Keys)
                  {
                      if (key is string && !((Hashtable)this.Values).Contains(((string)key).ToLower()))
                      {
                          ((Hashtable)this.Values).Add(((string)key).ToLower(), ((Hashtable)values)[key]);
                      }
                  }
              }
              else
              {
                  this.Values = values;
              }

              // Only one output encoding can apply, so asking for both HTML and URL escaping
              // throws.
              if (doHtmlEscape && doUrlEscape)
                  throw new NotImplementedException("Textmerger cannot both escape html and escape url.");

              this.DoHtmlEscape = doHtmlEscape;
              this.DoUrlEscape = doUrlEscape;
              this.UnknownValuesAsBlank = unknownValuesAsBlank;
              this.DefaultDateFormat = defaultDateFormat;
          }

          /// <summary>
          /// Resolves one match. It takes the field name from the first non-empty of the three
          /// field groups, looks the value up in the source, formats it, escapes it, and wraps
          /// non-empty results in the match's prefix and postfix. An unknown field or any exception
          /// gives FailedMerge, which is either the original $...$ text or an empty string.
          /// </summary>
          public string Replace(Match m)
          {
              string origExpr = m.Groups[MergeText_OrigExprGroup].Value;
              string prefix = m.Groups[MergeText_PrefixGroup].Value;
              // Only the #...# form (Field3) can hold backslash escapes, so the name is unescaped
              // only when Field1 and Field2 are both empty.
              bool escape = m.Groups[MergeText_Field1Group].Value.Length == 0 && m.Groups[MergeText_Field2Group].Value.Length == 0;
              string field = m.Groups[MergeText_Field1Group].Value.Length != 0 ? m.Groups[MergeText_Field1Group].Value : m.Groups[MergeText_Field2Group].Value.Length != 0 ? m.Groups[MergeText_Field2Group].Value : m.Groups[MergeText_Field3Group].Value;
              string unescapedField = escape ? UnEscape(field) : field;
              string format = m.Groups[MergeText_FormatGroup].Value.Length == 0 ? null : m.Groups[MergeText_FormatGroup].Value;
              string postfix = m.Groups[MergeText_PostfixGroup].Value;
              string textVal;
              object val;

              try
              {
                  textVal = null;

                  val = null;
                  // Lookup depends on the runtime type. A Hashtable is searched by the lower-cased
                  // name, a DataRow by column name, and a read-only or mutable dictionary by the
                  // exact key. Any other object goes through ReflectionHelper.ReadValue with the
                  // name, which may be dotted. A missing key sets textVal to the failed-merge
                  // text, which is returned before any formatting.
                  if (this.Values is Hashtable)
                  {
                      if (((Hashtable)this.Values).ContainsKey(unescapedField.ToLower()))
                      {
                          val = ((Hashtable)this.Values)[unescapedField.ToLower()];
                      }
                      else
                      {
                          textVal = this.FailedMerge(origExpr);
                      }
                  }
                  else if (this.Values is DataRow)
                  {
                      if (((DataRow)this.Values).Table.Columns.Contains(unescapedField))
                      {
                          val = ((DataRow)this.Values)[unescapedField];
                      }
                      else
                      {
                          textVal = this.FailedMerge(origExpr);
                      }
                  }
                  else if (this.Values is IReadOnlyDictionary<string, object>)
                  {
                      if (((IReadOnlyDictionary<string, object>)this.Values).ContainsKey(unescapedField))
                      {
                          val = ((IReadOnlyDictionary<string, object>)this.Values)[unescapedField];
                      }
                      else
                      {
                          textVal = this.FailedMerge(origExpr);
                      }
                  }
                  else if (this.Values is IDictionary<string, object>)
                  {
                      if (((IDictionary<string, object>)this.Values).ContainsKey(unescapedField))
                      {
                          val = ((IDictionary<string, object>)this.Values)[unescapedField];
                      }
                      else
                      {
                          textVal = this.FailedMerge(origExpr);
                      }
                  }

                  else
                  {
                      // No missing-field check is made for plain objects here; any exception
                      // thrown by the read is handled by the catch below.
                      val = ReflectionHelper.ReadValue(unescapedField, this.Values);
                  }

                  // FailedMerge can return an empty string, so the test is against null, not
                  // emptiness. Either way, failed text skips escaping and the prefix and postfix.
                  if (textVal != null)
                      return textVal;

                  if (val != null)
                  {
                      // An explicit format from the ${field:format}$ form wins over
                      // DefaultDateFormat. It is spliced into a composite format, so "yyyy-MM-dd"
                      // becomes "{0:yyyy-MM-dd}" and is applied in the current culture. A null
                      // value becomes an empty string.
                      if (format != null)
                          textVal = string.Format("{0:" + format + "}", val);
                      else
                      {
                          if (this.DefaultDateFormat != null && val is DateTime val2)
                              textVal = val2.ToString(this.DefaultDateFormat);
                          else
                              textVal = val.ToString();
                      }
                  }
                  else
                  {
                      textVal = "";
                  }

                  // Fields whose name starts with "html" are exempt from HTML encoding, so their
                  // text reaches the output unencoded. URL encoding has no such exemption.
                  if (this.DoHtmlEscape && !unescapedField.StartsWith("html"))
                      textVal = WebUtility.HtmlEncode(textVal);
                  else if (this.DoUrlEscape)
                      textVal = WebUtility.UrlEncode(textVal);
                  // Prefix and postfix are added only around non-empty text. "$Dear :name:, $"
                  // yields "Dear Ann, " when name is "Ann", and nothing at all when name is empty.
                  if (textVal.Length > 0) textVal = prefix + textVal + postfix;
                  return textVal;
              }
              catch (Exception)
              {
                  // Any exception during lookup, formatting or encoding falls back to FailedMerge,
                  // which either leaves the expression in place or blanks it.
                  return this.FailedMerge(origExpr);
              }
          }

          /// <summary>
          /// Returns "" when unknown values are to be blanked, and otherwise the given text
          /// unchanged.
          /// </summary>
          string FailedMerge(string field)
          {
              if (this.UnknownValuesAsBlank == true)
              {
                  return "";
              }
              return field;
          }

          /// <summary>
          /// Drops each backslash and keeps the character after it, so "a\#b" becomes "a#b" and a
          /// doubled backslash becomes one.
          /// </summary>
          string UnEscape(string escaped)
          {
              return Regex.Replace(escaped, @"\\(.)", "$1");
          }
      }

      /// <summary>
      /// Group numbers in MergeTextRegex, counted by the order of opening parentheses in the
      /// pattern. They must change together with the pattern.
      /// </summary>
      public static int MergeText_OrigExprGroup = 0;
      public static int MergeText_PrefixGroup = 2;
      public static int MergeText_Field1Group = 4;
      public static int MergeText_Field2Group = 8;
      public static int MergeText_Field3Group = 9;
      public static int MergeText_FormatGroup = 11;
      public static int MergeText_PostfixGroup = 13;

      /// <summary>
      /// Built on first use and then shared by every MergeText call.
      /// </summary>
      static Regex MergeTextRegex
      {
          get
          {
              if (_mergeTextRegex == null)
              {
                  // Each expression sits between dollar signs. It starts with an optional
                  // "prefix:" containing no colon or dollar, then one of three forms: a dotted
                  // name like a.b.c, a braced {name:format}, or #...# where a backslash escapes
                  // the next character. An optional ":postfix" follows. The conditional (?(6)...)
                  // requires ":format}" only when the opening brace in group 6 matched.
                  _mergeTextRegex = new Regex(@"\$(([^:$]*):)?(([\w_0-9]+(\.[\w_0-9]+)*)|(\{)?(([\w_0-9]+)|#(([^#\\]|\\.)+)#)(?(6):([^}]+)\}|))(:([^:$]*))?\$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
              }

              return _mergeTextRegex;
          }
      }
      static Regex _mergeTextRegex = null;

		/// <summary>
		/// Shorthand with no HTML or URL escaping, which leaves unknown fields as written.
		/// </summary>
		public static string MergeText(this string txt, object values)
		{
			return MergeText(txt, values, false, false);
		}

      /// <summary>
      /// Replaces every $...$ expression in txt through a new MergeMatchEvaluator, so the Hashtable
      /// copy is made once per call. When txt contains the literal "$debug$", an HTML table dump of
      /// the values is appended after merging. The dump is chosen by the runtime type of the
      /// values, and other types add nothing.
      /// </summary>
      public static string MergeText(string txt, object values, bool doHtmlEscape, bool unknownValuesAsBlank = false, string defaultDateFormat = null, bool doUrlEscape = false)
      {
          string origPart = "";

          var evaluator = new MergeMatchEvaluator(values, doHtmlEscape, doUrlEscape, unknownValuesAsBlank, defaultDateFormat);
          origPart = MergeTextRegex.Replace(txt, evaluator.Replace);

          if (txt.IndexOf("$debug$") > -1)
          {
              if (values is Hashtable)
              {
                  origPart += HashtableToString((Hashtable)values);
              }
              else if (values is DataTable)
              {
                  origPart += DataTableToString((DataTable)values);
              }
              else if (values is DataRow)
              {
                  origPart += DataRowToString((DataRow)values);
              }
              else if (values is DataRowView)
              {
                  origPart += DataRowToString(((DataRowView)values).Row);
              }
          }
          return origPart;
      }

      /// <summary>
      /// Lists items as "a, b and c", with the given word before the last item. Null or empty input
      /// gives "", and a single item is returned as is. The sequence is enumerated several times
      /// (Count, Take, Last), so a lazily evaluated input is evaluated again each time.
      /// </summary>
      public static string CommaSeparateWithAnd(IEnumerable<string> items, string and)
      {
          if (items == null)
              return "";
          if (items.Count() == 0)
              return "";
          if (items.Count() == 1)
              return items.First();
          return String.Join(", ", items.Take(items.Count() - 1)) + " " + and + " " + items.Last();
      }

      /// <summary>
      /// Splits on commas and keeps only parts that long.TryParse accepts; the rest are silently
      /// dropped, and null gives an empty list. Example: "1, x,3" gives [1, 3], since TryParse
      /// allows the leading space in " x" but not the letter.
      /// </summary>
      public static List<long> GetNumbersFromCSV(string csv)
      {
          List<long> valueList = new List<long>();

          var list = csv?.Split(',')?.ToList() ?? new List<string>();

          foreach (string val in list)
          {
              long valLong;

              if (long.TryParse(val, out valLong))
              {
                  valueList.Add(valLong);
              }
          }

          return valueList;
      }

		/// <summary>
		/// Debugging utility methodto convert a Data Row into an HTML table.
		/// </summary>
		/// <param name="values">Object to process.</param>
		/// <returns>HTML string.</returns>
      public static string DataRowToString(DataRow values)
      {
          // Emits one table row per column, holding the column name and the cell's text, in column
          // order.
          var ret = new StringBuilder();
          ret.Append("<table>\n");

          foreach (DataColumn col in values.Table.Columns)
          {
              string columnName = col.ColumnName == null ? "<null>" : col.ColumnName;
              string columnValue = values[col.Ordinal] == null ? "<null>" : values[col.Ordinal].ToString();
              ret.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>\n", columnName, columnValue);
          }

          ret.Append("</table>\n");

          return ret.ToString();
      }

      /// <summary>
      /// Writes a header line from the column names, then one line per row, each ended by
      /// AppendLine. csv is the field separator. When textQualifier is given, it wraps text and any
      /// qualifier inside the text is doubled.
      /// </summary>
      public static string DataTableToCsv(DataTable table, char csv, char? textQualifier)
      {
          StringBuilder buf = new StringBuilder();

          buf.AppendLine(DataColumnsToCsv(table.Columns, csv, textQualifier));

          foreach (DataRow row in table.Rows)
              buf.AppendLine(DataRowToCsv(row, csv, textQualifier));

          return buf.ToString();
      }

      /// <summary>
      /// Each name is optionally wrapped in the qualifier with inner qualifiers doubled, and a
      /// separator follows every field; TrimEnd then removes the trailing separator. Example:
      /// columns a and b"c with ';' and '"' give "a";"b""c".
      /// </summary>
      public static string DataColumnsToCsv(DataColumnCollection cols, char csv, char? textQualifier)
      {
          StringBuilder buf = new StringBuilder();

          foreach (DataColumn col in cols)
          {
              var name = col.ColumnName;

              if (name == null)
                  continue;

              if (textQualifier != null)
              {
                  buf.Append(textQualifier.Value);
                  buf.Append(col.ColumnName.Replace(textQualifier.Value.ToString(), textQualifier.Value.ToString() + textQualifier.Value.ToString()));
                  buf.Append(textQualifier.Value);
              }
              else
                  buf.Append(col.ColumnName);

              buf.Append(csv);
          }

          return buf.ToString().TrimEnd(csv);
      }

      /// <summary>
      /// Same layout as the header, but only values whose runtime type is string get the qualifier.
      /// Numbers, dates and other values are written with plain ToString in the current culture.
      /// </summary>
      public static string DataRowToCsv(DataRow row, char csv, char? textQualifier)
      {
          StringBuilder buf = new StringBuilder();

          foreach (DataColumn col in row.Table.Columns)
          {
              var name = col.ColumnName;

              if (name == null)
                  continue;

              var val = row[col.Ordinal] == null ? "<null>" : row[col.Ordinal].ToString();

              if (textQualifier != null && row[col.Ordinal] is string)
              {
                  buf.Append(textQualifier.Value);
                  buf.Append(val.Replace(textQualifier.Value.ToString(), textQualifier.Value.ToString() + textQualifier.Value.ToString()));
                  buf.Append(textQualifier.Value);
              }
              else
                  buf.Append(val);

              buf.Append(csv);
          }

          return buf.ToString().TrimEnd(csv);
      }

		/// <summary>
		/// Debugging utility methodto convert a Hashtable into an HTML table.
		/// </summary>
		/// <param name="values">Object to process.</param>
		/// <returns>HTML string.</returns>
		public static string HashtableToString(Hashtable values)
        {
            // Keys are turned into strings and sorted, so the dump has a stable order; null keys
            // are skipped.
            var arrayList = new ArrayList(values.Count);
            var ret = new StringBuilder();

            foreach (DictionaryEntry item in values)
                if (item.Key != null)
                    arrayList.Add(item.Key.ToString());

            arrayList.Sort();
            ret.Append("<table>\n");

            foreach (var key in arrayList)
            {
                string val = values[key] == null ? "<null>" : values[key].ToString();
                ret.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>\n", key, val);
            }

            ret.Append("</table>\n");

            return ret.ToString();
        }

		/// <summary>
		/// Debugging utility method to convert a DataTable into an HTML table.
		/// </summary>
		/// <param name="values">Object to process.</param>
		/// <returns>HTML string.</returns>
        public static string DataTableToString(DataTable values)
        {
            // Writes a header row from the column names, then one row per entry of DefaultView, so
            // the view's sort and filter apply. Cell text comes from ItemArray in column order.
            var ret = new StringBuilder();
            ret.Append("<table>\n");

            //
            // Create a table head from column names.
            //
            ret.Append("<tr>\n");

            foreach (DataColumn col in values.Columns)
            {
                ret.AppendFormat("<th>{0}</th>\n", col.ColumnName);
            }

            ret.Append("</tr>\n");

            //
            // Iterate through default view rows.
            //
            foreach (DataRowView drv in values.DefaultView)
            {
                ret.Append("<tr>\n");

                foreach (object obj in drv.Row.ItemArray)
                {
                    string val = obj == null ? "<null>" : obj.ToString();
                    ret.AppendFormat("<td>{0}</td>\n", val);
                }

                ret.Append("</tr>\n");
            }

            ret.Append("</table>\n");

            return ret.ToString();
        }

		#endregion
		#region String

		/// <summary>
		/// Puts a space before every capital A–Z, Æ, Ø or Å, then trims. "MyÆbleTest" becomes "My
		/// Æble Test", and runs of capitals are split letter by letter, so "ABC" gives "A B C".
		/// </summary>
		public static string SplitCamelCasing(string str)
		{
			Regex capitalLetterRegex = new Regex(@"(?<letter>[A-ZÅÆØ])", RegexOptions.Compiled);

			str = capitalLetterRegex.Replace(str, SplitCamelCasingEvaluator);

			return str.Trim();
		}

		private static string SplitCamelCasingEvaluator(Match m)
		{
			return " " + m.Groups["letter"].Value;
		}

		/// <summary>
		/// Selects which end to act on; used both for whitespace on each line and for dropping
		/// empty lines.
		/// </summary>
		public enum TrimMode { None, Start, End, Both };

		/// <summary>
		/// Splits a string into an array at newline (\r\n, \r or \n) points, can trim either each line or empty lines
		/// </summary>
		/// <param name="str">string to split</param>
		/// <param name="trimLines">how to handle whitespace at start or end of each line</param>
        /// <param name="trimEmptyLines">how to handle empty lines</param>
        /// <param name="maxLength">maximum length of each line</param>
		/// <returns></returns>
        public static string[] SplitLineBreaks2Array(string str, int maxLength, TrimMode trimLines, TrimMode trimEmptyLines)
		{
			// Replacing \r\n first and lone \r second turns every line break style into a single
			// \n. Doing it in the other order would turn each \r\n into two breaks.
			str = str.Replace("\r\n", "\n");
			str = str.Replace("\r", "\n");
			char[] delims = new char[] { '\n' };
			string[] arr = str.Split(delims);
            // With no length limit and no trimming, the raw split is returned as is.
            if (maxLength <= 0 && trimLines == TrimMode.None && trimEmptyLines == TrimMode.None) return arr;

            ArrayList al = new ArrayList();

			// adding stays true until the first line is kept. When trimEmptyLines is Start or
			// Both, empty lines before that point are dropped; once a line is kept, later empty
			// lines are kept as well.
			bool adding = true;
			foreach (string strLine in arr)
			{
			    string line;
				if (trimLines == TrimMode.Start)
					line = strLine.TrimStart();
				else if (trimLines == TrimMode.End)
					line = strLine.TrimEnd();
				else if (trimLines == TrimMode.Both)
					line = strLine.Trim();
				else
					line = strLine;

				if (line != "" || adding == false || trimEmptyLines == TrimMode.None || trimEmptyLines == TrimMode.End)
				{
                    adding = false;

                    // A line longer than maxLength is cut into pieces of maxLength characters,
                    // each added as its own entry, and the remainder is added last. Example:
                    // "abcdefg" with 3 gives "abc", "def" and "g". A maxLength of 0 or less
                    // disables cutting.
                    while (line.Length > maxLength && maxLength > 0)
                    {
                        string c = line.Substring(0, maxLength);

                        al.Add(c);

                        line = line.Substring(maxLength);
                    }

					al.Add(line);
				}
			}

			// For End or Both, empty entries are removed from the back until the first non-empty
			// one.
			if (trimEmptyLines == TrimMode.End || trimEmptyLines == TrimMode.Both)
			{
				adding = true;
				for (int x = al.Count - 1; x >= 0; x--)
				{
					if (adding == true && ((string)al[x]).Length == 0)
						al.RemoveAt(x);
					else
						adding = false;
				}
			}
			return (string[])al.ToArray(typeof(string));
		}
        /// <summary>
        /// Appends a space, then collects regex matches of up to splitLength characters that end at
        /// whitespace, and trims each one, so breaks fall at spaces. Example: "aa bb cc" with 5
        /// gives "aa bb" and "cc".
        /// </summary>
        public static List<string> SplitLongString(string longString, int splitLength)
        {
            longString = longString.Trim() + " ";
            Regex partRegex = new Regex(".{0," + splitLength + @"}\s");
            MatchCollection results = partRegex.Matches(longString);
            List<string> parts = new List<string>(results.Count);
            foreach (Match m in results)
                parts.Add(m.ToString().Trim());
            return parts;
        }

        /// <summary>
        /// Returns the first run of digits and whatever follows it, after skipping any , . : ; - or
        /// whitespace. Text before the digits is ignored. Example: "12 B" gives "12" and "B", and
        /// "12-b" gives "12" and "b". Without digits the match fails and both parts are empty
        /// strings.
        /// </summary>
        public static string[] SplitNumberAndLetter(string numberAndLetter)
        {
            var result = new string[2];
            var re = new Regex(@"(?<number>[0-9]+)([,.:;-]|\s)*(?<letter>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var m = re.Match(numberAndLetter);

            result[0] = m.Groups["number"].ToString();
            result[1] = m.Groups["letter"].ToString();

            return result;
        }

        public static string FullAddressString(string addressRoadName, string addressHouseNumber, string addressHouseLetter, string addressFloor, string addressDoor, string address1, string address2, string countryCode, string postalCode, string city)
        {
            return FullAddressString(addressRoadName, addressHouseNumber, addressHouseLetter, addressFloor, addressDoor, address1, address2, countryCode, postalCode, city, false);
        }

        /// <summary>
        /// The first line is road, number, letter, ", floor." and door, so ("Road", "12", "B", "3",
        /// "tv") gives "Road 12 B, 3. tv". address1 and address2 follow on their own lines, then
        /// "country-postcode city". Lines are joined with \r\n, or with ", " when oneLiner is true.
        /// When country, postal code and city are all empty, the last line trims to "-" and is left
        /// out.
        /// </summary>
        public static string FullAddressString(string addressRoadName, string addressHouseNumber, string addressHouseLetter, string addressFloor, string addressDoor, string address1, string address2, string countryCode, string postalCode, string city, bool oneLiner)
        {
            var gadeNrBygn = $"{addressRoadName} {addressHouseNumber}";
            if (!string.IsNullOrEmpty(addressHouseLetter)) gadeNrBygn += " " + addressHouseLetter;
            if (!string.IsNullOrEmpty(addressFloor)) gadeNrBygn += $", {addressFloor}.";
            if (!string.IsNullOrEmpty(addressDoor)) gadeNrBygn += " " + addressDoor;

            var s = gadeNrBygn;
            if (!string.IsNullOrEmpty(address1)) s += "\r\n" + address1;
            if (!string.IsNullOrEmpty(address2)) s += "\r\n" + address2;

            var row2 = $"{countryCode}-{postalCode} {city}".Trim();

            if (row2 != "-") s += "\r\n" + row2;
            return oneLiner ? s.Replace("\r\n", ", ") : s;
        }

		/// <summary>
		/// Wraps each e-mail-like substring in a mailto anchor with class "hl email". The
		/// lookbehind rejects a local part that ends in a dot, and the final domain label must be 2
		/// to 4 letters.
		/// </summary>
		public static string MakeMailToLinks(string text)
		{
			Regex emailAddressRegex = new Regex(@"([A-Z0-9._+%\-]+(?<!\.)@([A-Z0-9_+%\-]+\.)+[A-Z]{2,4})", RegexOptions.IgnoreCase);
			return emailAddressRegex.Replace(text, "<a href=\"mailto:$1\" class=\"hl email\">$1</a>");
		}

		/// <summary>
		/// True when any character is not a decimal digit; an empty string gives false.
		/// </summary>
		public static bool HasNonDigit(string src)
		{
			return Regex.Match(src, @"\D", RegexOptions.Compiled).Success;
		}


        private static string xToString<T>(T x) { return x.ToString(); }
		[Obsolete("Use string.Join instead", false)]
		public static string ListToString<T>(T[] list, string separator)
		{
			return string.Join(separator, Array.ConvertAll(list, new Converter<T, string>(xToString)));
		}

		[Obsolete("Use string.Join instead", false)]
		public static string ListToString<T>(T[] list, string separator, Converter<T, string> converter)
		{
			return string.Join(separator, Array.ConvertAll(list, converter));
		}

		/// <summary>
		/// Uses newline, tab, space and comma as separators and drops empty entries.
		/// </summary>
		public static List<T> StringToList<T>(string text)
		{
			return StringToList<T>(text, new string[] { "\n", "\t", " ", @"," }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Keeps only the parts that ReflectionHelper.TryParse&lt;T&gt; accepts. Null or empty text
		/// returns null rather than an empty list, while text with no parsable parts gives an empty
		/// list.
		/// </summary>
		public static List<T> StringToList<T>(string text, string[] separators, StringSplitOptions splitOption)
		{
			if (string.IsNullOrEmpty(text))
				return null;

			string[] split = text.Split(separators, splitOption);
			List<T> keys = new List<T>();
			foreach (string s in split)
			{
				T val;
				bool ok = ReflectionHelper.TryParse<T>(s, out val);
				if (ok)
					keys.Add(val);
			}
			return keys;
		}

		/// <summary>
		/// Finds each occurrence of pattern by comparing upper-cased copies, then copies the
		/// original text between hits, plus the replacement, into a char buffer, so unmatched text
		/// keeps its case. Example: ("Hello hello", "HELLO", "hi") gives "hi hi". When nothing
		/// matches, original is returned as is.
		/// </summary>
		public static string ReplaceCaseInsensitively(string original, string pattern, string replacement)
		{
			int count, position0, position;
			position = position0 = 0;
			string upperString = original.ToUpper();
			string upperPattern = pattern.ToUpper();
			int inc = (original.Length / pattern.Length) *
					  (replacement.Length - pattern.Length);
			char[] chars = new char[original.Length + Math.Max(0, inc)];
			while ((count = upperString.IndexOf(upperPattern,
											position0)) != -1)
			{
				for (int i = position0; i < count; ++i)
					chars[position++] = original[i];
				for (int i = 0; i < replacement.Length; ++i)
					chars[position++] = replacement[i];
				// The search resumes after the matched pattern, so matches never overlap and
				// replacement text is never searched again.
				position0 = count + pattern.Length;
			}
			if (position0 == 0) return original;
			for (int i = position0; i < original.Length; ++i)
				chars[position++] = original[i];
			return new string(chars, 0, position);
		}

		/// <summary>
		/// Wraps in &lt;u&gt; the single character where c first occurs in text, ignoring case;
		/// only that one character is wrapped, even if c is longer. Example: ("f", "Save File")
		/// gives "Save &lt;u&gt;F&lt;/u&gt;ile".
		/// </summary>
		public static string UnderlineFirstOccurence(string c, string text)
		{
			int i = text.ToLower().IndexOf(c.ToLower());
			if (i >= 0)
				return text.Substring(0, i) + "<u>" + text[i] + "</u>" + text.Substring(i + 1);
			return text;
		}

		#endregion

		/// <summary>
		/// Removes every occurrence of a fixed marker string, wherever it appears and not only at
		/// the start; null is returned as is.
		/// </summary>
		public static string StripByteOrderMarks(string input)
		{
			if (input == null)
				return input;
			return input.Replace("ï»¿", string.Empty);
		}

		/// <summary>
		/// Removes all control characters from a string
		/// </summary>
		/// <param name="text">the string to strip of control characters</param>
		/// <returns>the string without control characters</returns>
		public static string StripControlCharacters(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var outString = new StringBuilder();

            foreach (char c in text)
			{
				// char.IsControl covers the C0 and C1 control ranges, so tabs, carriage returns
				// and line feeds are removed as well.
				if (!char.IsControl(c))
                    outString.Append(c);
			}

            return outString.ToString();
		}

		/// <summary>
		/// Keeps tab, line feed, carriage return and the ranges 0x20–0xD7FF and 0xE000–0xFFFD, and
		/// drops every other char. Surrogate code units (0xD800–0xDFFF) fall outside both ranges,
		/// so characters outside the Basic Multilingual Plane, such as emoji, are removed too.
		/// </summary>
		public static string StripNonValidXMLCharacters(string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;

			// Capacity and maximum capacity are both s.Length, which is enough because the result
			// can only shrink.
			var res = new StringBuilder(s.Length, s.Length);

			foreach (var c in s.ToCharArray())
			{
				if ((c == 0x9) || (c == 0xA) || (c == 0xD) ||
					((c >= 0x20) && (c <= 0xD7FF)) ||
					((c >= 0xE000) && (c <= 0xFFFD)))
				{
					res.Append(c);        // valid, add character to result string
				}
				// else ignored
			}

			return res.ToString();
		}

		/// <summary>
		/// Adds only an apostrophe after a final s, x or z in any case, and "s" otherwise: "Bus"
		/// gives "Bus'" and "Bil" gives "Bils".
		/// </summary>
		public static string AsGenitiv(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			string lc = text.Substring(text.Length - 1);
            if (lc.ToLower() == "s" || lc.ToLower() == "x" || lc.ToLower() == "z")
				return text + "'";
			else
				return text + "s";
		}

		/// <summary>
		/// Cuts s so that the kept text plus the suffix fit in maxLength characters. Example:
		/// ("abcdefgh", 6) keeps 6 - 3 = 3 characters and gives "abc...". The suffix must be
		/// shorter than maxLength or ArgumentException is thrown, but that check runs only for
		/// non-empty s. A null suffix means a plain cut.
		/// </summary>
		public static string Truncate(string s, int maxLength, string suffix = "...")
		{
			if (string.IsNullOrEmpty(s))
				return s;

		    if (suffix != null && suffix.Length >= maxLength)
		        throw new ArgumentException("MaxLength must be bigger than length of suffix", "maxLength");

		    if (s.Length <= maxLength)
				return s;

		    var charCountWithoutSuffix = maxLength - (suffix?.Length ?? 0);

		    // If the last kept char is a high surrogate, the cut moves back one so a surrogate
		    // pair is never split. With maxLength 4 and "..." only one char is kept, and if that
		    // is the first half of an emoji, nothing is kept before the suffix.
		    var lastIndex = charCountWithoutSuffix > 0 && char.IsHighSurrogate(s[charCountWithoutSuffix - 1]) 
		        ? charCountWithoutSuffix - 1 
		        : charCountWithoutSuffix;

		    return s.Substring(0, Math.Max(0, lastIndex)) + suffix;
		}

        /// <summary>
        /// Builds length characters, each the character whose code is 32 plus the byte from
        /// CryptographicRandomNumberGenerator.GetNextByte(90). A length of 0 or less gives an empty
        /// string.
        /// </summary>
        public static string GetRandomString(int length)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                byte offsetFrom32 = CryptographicRandomNumberGenerator.GetNextByte(90);
                char nextChar = Convert.ToChar(offsetFrom32 + 32);
                sb.Append(nextChar);
            }

            return sb.ToString();
        }

        private static char[] LetterAndDigitCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVUWXYZ0123456789".ToCharArray();

        public static string GetRandomStringWithLettersAndDigitsOnly(int length)
        {
            return GetRandomStringFromCharacterSet(length, LetterAndDigitCharacters);
        }

        /// <summary>
        /// Pool without characters that are easily confused when read: lower-case i, j, l, o,
        /// upper-case I, O and the digits 0 and 1.
        /// </summary>
        private static char[] EasyToDistinguishLetterAndDigitCharacters = "abcdefghkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVUWXYZ23456789".ToCharArray();

        public static string GetRandomStringWithEasyToDistinguishLettersAndDigitsOnly(int length)
        {
            return GetRandomStringFromCharacterSet(length, EasyToDistinguishLetterAndDigitCharacters);
        }

        /// <summary>
        /// Picks each character by an index from GetNextByte, bounded by the set's length cast to
        /// byte. The set must therefore hold at most 255 characters for the bound to equal its
        /// length.
        /// </summary>
        public static string GetRandomStringFromCharacterSet(int length, char[] allowedCharacters)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                byte charIndex = CryptographicRandomNumberGenerator.GetNextByte((byte)allowedCharacters.Length);
                sb.Append(allowedCharacters[charIndex]);
            }

            return sb.ToString();
        }

	    /// <summary>
	    /// Default reply and forward markers in several languages, used when the
	    /// EmailSubjectPrefixes setting is absent.
	    /// </summary>
	    private static readonly string[] _EmailSubjectPrefixes =
	    {
	        "Reply:", "Re:", "Forward:", "Fw:", "Fwd:",
	        "Svar:", "SV:", "VS:", "Antworten:", "AW:",
	        "Betr.:", "Weiterleiten:", "Weitergeleitet:", "WG:", "TR:", "VB:"
	    };

	    /// <summary>
	    /// Reads the semicolon-separated EmailSubjectPrefixes setting on every call and falls back
	    /// to the built-in list. It builds ^((?:Re:|Fwd:|...)(?:\s*))*, which removes any chain of
	    /// leading markers together with the spaces after them, ignoring case. Example: "RE: Fwd:
	    /// Offer" gives "Offer". SmartJoin drops empty entries, so stray semicolons in the setting
	    /// add no empty alternative.
	    /// </summary>
	    public static string RemoveEmailSubjectPrefix(string subject)
	    {
	        var emailSubjectPrefixes = AppSettingsProvider.Get("EmailSubjectPrefixes");
	        var prefixes =
              emailSubjectPrefixes == null ? _EmailSubjectPrefixes : emailSubjectPrefixes.Split(';');

	        if (prefixes.Length == 0)
	            return subject;

	        string pattern = string.Format(@"^((?:{0})(?:\s*))*", SmartJoin(null, null, "|", prefixes));
	        
	        return Regex.Replace(subject, pattern, "", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	    }

	    /// <summary>
	    /// Strips existing markers before adding one, so replying to "Re: Re: x" gives a single
	    /// prefix plus "x". The default prefix is the localized "Re:".
	    /// </summary>
	    public static string GenerateReplyMailSubject(string subject, string prefix = null)
	    {
	        return GenerateReplyForwardMailSubject(subject, prefix ?? _("Re:"));
	    }

	    public static string GenerateForwardMailSubject(string subject)
	    {
	        return GenerateReplyForwardMailSubject(subject, _("Fwd:"));
	    }

	    /// <summary>
	    /// The result is the prefix, one space, and the trimmed subject without its markers.
	    /// </summary>
	    private static string GenerateReplyForwardMailSubject(string subject, string prefix)
	    {
	        return prefix + " " + RemoveEmailSubjectPrefix(subject).Trim();
	    }

	    /// <summary>
	    /// Null or whitespace returns IsNullOrWhitespaceValid. Otherwise the pattern looks for a
	    /// two-digit day valid for the two-digit month that follows it, then six digits, or for ten
	    /// zeros. Days go up to 31 for months 01, 03, 05, 07, 08, 10 and 12, up to 30 for 04, 06,
	    /// 09 and 11, and up to 29 for 02. Example: a value starting "3102" fails because February
	    /// allows no 31st.
	    /// </summary>
	    public static bool IsValidCprNumber(string cpr, bool IsNullOrWhitespaceValid = false)
	    {
            if (string.IsNullOrWhiteSpace(cpr))
                return IsNullOrWhitespaceValid;
	        const string pattern = @"((((0[1-9]|1[0-9]|2[0-9]|3[0-1])(01|03|05|07|08|10|12))|((0[1-9]|1[0-9]|2[0-9]|30)(04|06|09|11))|((0[1-9]|1[0-9]|2[0-9])(02)))[0-9]{6})|0000000000";

	        var expr = new Regex(pattern, RegexOptions.Compiled);

	        return expr.IsMatch(cpr);
	    }

        /// <summary>
        /// Null or whitespace returns IsNullOrWhitespaceValid; otherwise the input must contain a
        /// run of ten digits.
        /// </summary>
        public static bool IsValidCprFormat(string cpr, bool IsNullOrWhitespaceValid = false)
        {
            if (string.IsNullOrWhiteSpace(cpr))
                return IsNullOrWhitespaceValid;
            string pattern = @"[0-9]{10}";

            Regex expr = new Regex(pattern, RegexOptions.Compiled);

            return expr.IsMatch(cpr);
        }

        /// <summary>
        /// A null partyName gives null. A non-empty organization is appended in parentheses, as in
        /// "Name (Org)".
        /// </summary>
        public static string CombinePartyName(string partyName, string organizationName)
        {
            if (partyName == null)
            {
                return null;
            }

            return string.IsNullOrEmpty(organizationName)
                ? partyName
                : string.Format("{0} ({1})", partyName, organizationName);
        }

        /// <summary>
        /// Takes the first character of each space-separated part and upper-cases the result.
        /// Consecutive spaces give empty parts, which contribute a space: "foo  bar" gives "F B".
        /// </summary>
        public static string GetInitials(string partyName)
        {
            return new string(partyName.Split(' ').Select(s => s.Length > 0 ? s[0] : ' ').ToArray()).ToUpper();
        }

        /// <summary>
        /// Returns up to length characters before index, with a leading "..." when more text lies
        /// before them; index 0 gives null. Example: ("abcdefgh", 6, 3) gives "...def", and with
        /// index 2 it gives "ab".
        /// </summary>
        public static string GetPreceding(this string str, int index, int length)
        {
            if (index == 0)
                return null;

            var start = index - length;

            if (start > 0)
                return string.Format("...{0}", str.Substring(start, length));

            return str.Substring(0, index);
        }

        /// <summary>
        /// Returns up to length characters from index, with a trailing "..." when the text
        /// continues after them; an index at or past the end gives null. Example: ("abcdefgh", 2,
        /// 3) gives "cde...", and with index 6 it gives "gh".
        /// </summary>
        public static string GetSubsequent(this string str, int index, int length)
        {
            if (index >= str.Length)
                return null;

            if (index + length < str.Length)
                return string.Format("{0}...", str.Substring(index, length));

            return str.Substring(index);
        }

        /// <summary>
        /// Drops fromStart characters from the start. A negative value throws ArgumentException,
        /// and a value past the end throws from Substring.
        /// </summary>
        public static string Slice(this string str, int fromStart)
        {
            if (fromStart < 0)
                throw new ArgumentException("fromStart must be at least 0");

            return str.Substring(fromStart);
        }

        /// <summary>
        /// Drops fromStart characters from the start and fromEnd from the end: ("abcdef", 1, 2)
        /// gives "bcd". A sum larger than the length throws from Substring.
        /// </summary>
        public static string Slice(this string str, int fromStart, int fromEnd)
        {
            if (fromStart < 0)
                throw new ArgumentException("fromStart must be at least 0");

            if (fromEnd < 0)
                throw new ArgumentException("fromEnd must be at least 0");

            return str.Substring(fromStart, str.Length - fromStart - fromEnd);
        }

        /// <summary>
        /// Removes one leading copy of stringToRemove when present; the Multiple forms below repeat
        /// until it no longer matches.
        /// </summary>
        public static string TrimStringStart(this string str, string stringToRemove)
            => str.StartsWith(stringToRemove) ? Slice(str, stringToRemove.Length) : str;

        /// <summary>
        /// Removes one trailing copy: "a.txt.txt" with ".txt" gives "a.txt".
        /// </summary>
        public static string TrimStringEnd(this string str, string stringToRemove)
            => str.EndsWith(stringToRemove) ? Slice(str, 0, stringToRemove.Length) : str;

        /// <summary>
        /// Recurses on what is left after each removal: "xxab" with "x" gives "ab".
        /// </summary>
        public static string TrimStringStartMultiple(this string str, string stringToRemove)
            => str.StartsWith(stringToRemove) ? TrimStringStartMultiple(Slice(str, stringToRemove.Length), stringToRemove) : str;

        public static string TrimStringEndMultiple(this string str, string stringToRemove)
            => str.EndsWith(stringToRemove) ? TrimStringEndMultiple(Slice(str, 0, stringToRemove.Length), stringToRemove) : str;

        public static string ReplaceFirstOccurrence(this string str, string oldString, string newString)
            => ReplaceFirstOrLastOccurrence(str, oldString, newString, true);

        public static string ReplaceLastOccurrence(this string str, string oldString, string newString)
            => ReplaceFirstOrLastOccurrence(str, oldString, newString, false);

        /// <summary>
        /// Finds oldString with IndexOf or LastIndexOf (current-culture comparison) and swaps only
        /// that occurrence; no match returns str unchanged. Example: replacing the last "a" of
        /// "banana" with "o" gives "banano".
        /// </summary>
        private static string ReplaceFirstOrLastOccurrence(this string str, string oldString, string newString, bool first)
        {
            var index = first ? str.IndexOf(oldString) : str.LastIndexOf(oldString);

            if (index == -1)
                return str;

            return str.Remove(index, oldString.Length).Insert(index, newString);
        }

        /// <summary>
        /// Returns false when either argument is null instead of throwing; otherwise it is an
        /// IndexOf with the given comparison.
        /// </summary>
        public static bool Contains(string source, string toCheck, StringComparison comp)
        {
            return source != null && toCheck != null && source.IndexOf(toCheck, comp) >= 0;
        }

        public static bool ContainsIgnoreCase(string source, string toCheck)
            => StringExtensions.Contains(source, toCheck, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null or empty is valid unless emptyStringResultsInError is set. Otherwise
        /// EmailValidator.TryValidate runs and its error code is mapped to a localized message in
        /// errorMessage. An address it accepts is then checked against the optional
        /// invalidEmailRegex setting, and a match there makes the address invalid with its own
        /// message. On full success errorMessage ends as null.
        /// </summary>
        public static bool IsValidEMail(this string email, ref string errorMessage, bool emptyStringResultsInError = false)
        {
            if (string.IsNullOrEmpty(email))
            {
                if (emptyStringResultsInError)
                {
                    errorMessage = _("The email address is empty.");
                    return false;
                }

                return true;
            }
            
            var result = EmailValidator.TryValidate(email, true, true, out EmailValidationError error);

            // Error codes not listed here leave errorMessage as it was.
            switch (error.Code)
            {
                case EmailValidationErrorCode.None:
                    errorMessage = null;
                    break;

                case EmailValidationErrorCode.StringNullEmptyOrWhiteSpace:
                    errorMessage = _("The email address is empty.");
                    break;

                case EmailValidationErrorCode.LocalPartExceeds254Characters:
                    errorMessage = _("The email address exceeds the maximum length of 254 characters.");
                    break;

                case EmailValidationErrorCode.LocalPartContainsUnterminatedQuote:
                    errorMessage = _("The local part of the email address contains an unterminated quoted-string.");
                    break;

                case EmailValidationErrorCode.LocalPartContainsInvalidCharacter:
                    errorMessage = _("The local part of the email address contains an invalid character at position {0}.",
                        error.ErrorIndex);
                    break;

                case EmailValidationErrorCode.LocalPartIncomplete:
                    errorMessage = _("The local part of the email address is incomplete.");
                    break;

                case EmailValidationErrorCode.LocalPartExceeds64Characters:
                    errorMessage = _("The local part of the email address exceeds the maximum length of 64 characters.");
                    break;

                case EmailValidationErrorCode.DomainExceeds253Characters:
                    errorMessage = _("The domain of the email address exceeds the maximum length of 253 characters.");
                    break;

                case EmailValidationErrorCode.DomainLabelExceeds63Characters:
                    errorMessage = _("A domain label (subdomain) of the email address exceeds the maximum length of 63 characters.");
                    break;
                
                case EmailValidationErrorCode.DomainContainsInvalidCharacter:
                    errorMessage = _("The domain of the email address contains an invalid character at position {0}.",
                        error.ErrorIndex);
                    break;

                case EmailValidationErrorCode.DomainIncomplete:
                    errorMessage = _("The domain of the email address is incomplete.");
                    break;

                case EmailValidationErrorCode.DomainLabelIncomplete:
                    errorMessage =
                        _("A domain label (subdomain) of the email address is incomplete.");
                    break;

                case EmailValidationErrorCode.IPAddressLiteralIncomplete:
                    errorMessage = _("The IP address literal is incomplete.");
                    break;

                case EmailValidationErrorCode.IPAddressLiteralMissingClosingSquareBrace:
                    errorMessage = _("The IP address literal of the email address is missing the closing ']'.");
                    break;

                case EmailValidationErrorCode.UnexpectedCharactersAfterDomain:
                    errorMessage = _("The email address contains unexpected characters after the end of the domain.");
                    break;
            }

            if (!result) 
                return result;

            // Only addresses the library accepts reach the configurable check, and this result
            // replaces errorMessage.
            var (isValid, customErrorMessage) = CheckCustomEmailFormatConstraintsUsingAppSettings();
            errorMessage = customErrorMessage;
            return isValid;

            (bool, string) CheckCustomEmailFormatConstraintsUsingAppSettings()
            {
                // The invalidEmailRegex setting describes addresses to reject, so a match means
                // invalid. It is read and built on every call, ignoring case and culture.
                var regex = AppSettingsProvider.Get("invalidEmailRegex");

                if (regex == null)
                    return (true, null);

                var re = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                if (!re.IsMatch(email))
                    return (true, null);

                return (false, _("E-mail-adressen er ugyldig"));
            }
        }

        /// <summary>
        /// Returns true exactly when errorMsg stays null. Non-blank input must match
        /// PhoneNumber.PhoneNumberRegexPattern and must not match the optional
        /// invalidPhoneNumberRegex setting. Blank input fails only when emptyStringResultsInError
        /// is set. Every failure uses the same localized message.
        /// </summary>
        public static bool IsValidPhoneNumber(string strVal, ref string errorMsg, bool emptyStringResultsInError = false)
        {
	        errorMsg = null;

            if (!string.IsNullOrWhiteSpace(strVal))
            {
                string phoneNumberRegexPattern = PhoneNumber.PhoneNumberRegexPattern;
                Regex expr = new Regex(phoneNumberRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

                if (!expr.IsMatch(strVal))
                {
                    errorMsg = _("Invalid phone number");
                }
                else
                {
                    var modelPhoneNumberRegex = AppSettingsProvider.Get("invalidPhoneNumberRegex");

                    if (modelPhoneNumberRegex != null)
                    {
                        var re = new Regex(modelPhoneNumberRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled);

                        if (re.IsMatch(strVal))
                        {
                            errorMsg = _("Invalid phone number");
                        }
                    }
                }
            }
            else if (emptyStringResultsInError)
                errorMsg = _("Invalid phone number");

            return errorMsg == null;
        }

        /// <summary>
        /// Convenience form where an empty value counts as valid and the message is discarded.
        /// </summary>
        public static bool IsValidEMail(this string s)
        {
            string errorMessage = null;
            return IsValidEMail(s, ref errorMessage);
        }

        public static CanResult IsValidEMails(string emailSequence)
        {
            if (string.IsNullOrEmpty(emailSequence))
                return CanResult.Success;

            var emails = emailSequence.Split(',', ';');

            foreach (var email in emails.Select(email => email.Trim()))
            {
                string errorMessage = null;

                if (IsValidEMail(email, ref errorMessage, true))
                    continue;

                return CanResult.Failure(_("Invalid email address: {0}", email) + "\n" + errorMessage);
            }

            return CanResult.Success;
        }

	    /// <summary>
	    /// An empty string is valid. Otherwise the URL is valid when new Uri accepts it, which
	    /// requires an absolute URI. On failure errorMsg gets a fixed message; on success errorMsg
	    /// is left untouched.
	    /// </summary>
	    public static bool IsValidURL(string url, ref string errorMsg)
        {
            if (url.Length == 0)
                return true;

            try
            {
                var x = new Uri(url);

                return true;
            }
            catch (Exception)
            {
                errorMsg = "Web-adressen er ugyldig";
                return false;
            }
        }

        #region File path and URLs
        /// <summary>
        /// Converts any file path to an absolute file URL.
        /// </summary>
        /// <param name="filePath">The path to convert.</param>
        /// <returns>A string representing the file URL.  This URL will always
        /// start with file:/// and will be encoded as UTF8, escaped per RFC2396.</returns>
        public static string FilePathToUrl(string filePath)
        {
            StringBuilder url = new StringBuilder();
            foreach (char ch in filePath)
            {
                if ((ch >= 'a' && ch <= 'z')
                    || (ch >= 'A' && ch <= 'Z')
                    || (ch >= '0' && ch <= '9')
                    || ch == '+'
                    || ch == '/'
                    || ch == ':'
                    || ch == '.'
                    || ch == '-'
                    || ch == '_'
                    || ch == '~'
                    || ch > 255
                )
                {
                    url.Append(ch);
                    continue;
                }

                // Reached only for characters not kept above; since '/' is already kept, this maps
                // '\' where the platform treats it as a separator.
                if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar)
                {
                    url.Append('/');
                    continue;
                }

                url.Append(string.Format("%{0:X2}", (int)ch));
            }

            // are we a UNC share? then we need to insert file:// to be safe
            // otherwise, we will have 4 slashes, because we already have the path prefix
            if (url.Length >= 2 && url[0] == '/' && url[1] == '/')
                url.Insert(0, "file:");
            else
                url.Insert(0, "file:///");

            return url.ToString();
        }

        public static string FileUrlToPath(this string fileUrl)
            => fileUrl.Replace("file:///", string.Empty);

        public static bool StartsWithFilePrefix(string potentialFileUrl)
        {
            return !potentialFileUrl.IsNullOrEmpty() && potentialFileUrl.StartsWith("file:///");
        }


        #endregion

        /// <summary>
        /// Replaces æ, ø and å with ae, oe and aa, and their capitals with AE, OE and AA; all other
        /// characters pass through. Example: "Ærø" gives "AEroe".
        /// </summary>
        public static string DanishToAscii(string str)
        {
            var res = new StringBuilder();

            foreach (var c in str)
            {
                switch (c)
                {
                    case 'æ' :
                        res.Append("ae");
                        break;
                    case 'ø' :
                        res.Append("oe");
                        break;
                    case 'å':
                        res.Append("aa");
                        break;
                    case 'Æ' :
                        res.Append("AE");
                        break;
                    case 'Ø' :
                        res.Append("OE");
                        break;
                    case 'Å':
                        res.Append("AA");
                        break;
                    default:
                        res.Append(c);
                        break;
                }
            }

            return res.ToString();
        }

        /// <summary>
        /// Case-insensitive test for æ, ø or å.
        /// </summary>
        public static bool ContainsDanishLetter(string str)
        {
            return Regex.Match(str, @"[æøå]", RegexOptions.IgnoreCase).Success;
        }

        public static string Strip(string str)
        {
            return Strip(str, true);
        }

        /// <summary>
        /// Transliterates Danish letters first so they survive the filter, then keeps only ASCII
        /// letters, digits, '-', '_' and '.', and optionally lower-cases the result. Example: "Å
        /// Ø-fil!.txt" becomes "AA OE-fil!.txt", then "AAOE-fil.txt", then "aaoe-fil.txt".
        /// </summary>
        public static string Strip(string str, bool toLower)
        {
            str = DanishToAscii(str);
            str = Regex.Replace(str, "[^a-zA-Z0-9-_.]", "");

            if (toLower)
                str = str.ToLower();

            return str;
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added later for quotes and line breaks
        /// are not doubled again. Both quote kinds are escaped, so the result fits in either quote
        /// style. Null gives an empty string.
        /// </summary>
        public static string EscapeForJavaScriptString(this object text)
		{
			if (text == null)
				return "";

			string res = text.ToString().Replace("\\", @"\\");
			res = res.Replace("'", @"\'");
			res = res.Replace("\"", "\\\"");
			res = res.Replace("\n", "\\n");
			res = res.Replace("\r", "\\r");
			return res;
		}

		/// <summary>
		/// Octal escapes for double quote, single quote and backslash; each gets a backslash
		/// before it. NUL, backspace and SUB are written as C# escape sequences.
		/// </summary>
		private static Regex CSharpStringRegex = new Regex(@"[\042\047\134]");

		public static string EscapeForCSharpString(string s)
		{
			if (s == null)
				return null;

			return CSharpStringRegex.Replace(s, @"\$0").Replace("\n", @"\n").Replace("\r", @"\r").Replace("\t", @"\t").Replace("\0", @"\0").Replace("\b", @"\b").Replace("\u001A", @"\u001A");
		}

		/// <summary>
		/// null becomes the literal text null; anything else becomes the escaped text in double
		/// quotes, ready to use as a C# literal.
		/// </summary>
		public static string EscapeForCSharpStringWithQuotes(this string s)
		{
			if (s == null)
				return "null";

			return "\"" + EscapeForCSharpString(s) + "\"";
		}

		/// <summary>
		/// Prepares text for a verbatim literal by doubling double quotes and backslashes: a"b
		/// becomes a""b, and a\b becomes a\\b.
		/// </summary>
		public static string EscapeForMultilineCSharpString(string s)
		{
			string res = s;
			res = res.Replace(@"\""", @"""");
			res = res.Replace(@"\", @"\\");
			res = res.Replace(@"""", @"""""");
			res = res.Replace(@"\\'", @"\'");
			return res;
		}


		public static string EscapeForCSV(object text)
		{
			return EscapeForCSV(text, true, null);
		}

		/// <summary>
		/// Always quotes the field and doubles inner quotes; null gives an empty quoted field. When
		/// keepLinefeeds is false, \r becomes \n first, so a \r\n pair becomes two copies of
		/// lineFeedText, and a null lineFeedText removes the breaks. Example: say "hi" becomes "say
		/// ""hi""".
		/// </summary>
		public static string EscapeForCSV(object text, bool keepLinefeeds, string lineFeedText)
		{
			if (text == null)
				return "\"\"";

			string res = text.ToString().Replace("\"", "\"\"");
			if (keepLinefeeds == false)
			{
				res = res.Replace("\r", "\n");
				res = res.Replace("\n", lineFeedText);
			}
			return "\"" + res + "\"";
		}

        public static string EscapeForUdgiver3(string text)
        {
            return EscapeForUdgiver3(text, -1);
        }
        public static string EscapeForUdgiver3(string text, int maxLength)
        {
            return EscapeForUdgiver3(text, maxLength, false);
        }
		/// <summary>
		/// Semicolons become commas, and each \r or \n becomes a space. A maxLength below zero
		/// means no limit. Over the limit, the method throws ApplicationException naming the text
		/// and the limit, or cuts to maxLength when truncate is set. The length test can use the
		/// original text because every replacement swaps one character for one.
		/// </summary>
		public static string EscapeForUdgiver3(string text, int maxLength, bool truncate)
		{
            string res = text.Replace(";", ",");
            res = res.Replace("\r", " ");
            res = res.Replace("\n", " ");
            if (!truncate && maxLength >= 0 && text.Length > maxLength)
                throw new ApplicationException(string.Format("Teksten '{0}' er for lang i forhold til specifikationen (Max {1} tegn)", text, maxLength));
            if (truncate && maxLength >= 0 && text.Length > maxLength)
                res = res.Remove(maxLength);
			return res;
		}

		/// <summary>
		/// Quotes one argument with the backslash-and-quote rules that
		/// SplitCommandLineToFilenameAndArgs reads back. Backslashes are doubled before a quote and
		/// at the end, every quote gets a backslash, and other backslashes are copied as they are.
		/// Example: a\"b\ becomes "a\\\"b\\".
		/// </summary>
		public static void EscapeForCommandLine(string argument, StringBuilder commandLine)
		{
			commandLine.Append('"');
			for (int i = 0; i < argument.Length; ++i)
			{
				int numberBackslashes = 0;

				while (i < argument.Length && argument[i] == '\\')
				{
					++i;
					++numberBackslashes;
				}

				if (i == argument.Length)
				{
					// Trailing backslashes are doubled because the closing quote follows them
					// directly and would otherwise be read as escaped.
					commandLine.Append('\\', numberBackslashes * 2);
					break;
				}
				else if (argument[i] == '"')
				{
					// 2n+1 backslashes: n pairs stand for the original backslashes, and the extra
					// one escapes the quote itself.
					commandLine.Append('\\', numberBackslashes * 2 + 1);
					commandLine.Append(argument[i]);
				}
				else
				{
					commandLine.Append('\\', numberBackslashes);
					commandLine.Append(argument[i]);
				}
			}

			commandLine.Append('"');
		}

		public static string EscapeForCommandLine(string argument)
		{
			var res = new StringBuilder(argument.Length * 2);
			EscapeForCommandLine(argument, res);
			return res.ToString();
		}

		/// <summary>
		/// An empty argument is written as "" so it is not lost. Arguments with no quotes and no
		/// whitespace are left as they are, and all others are fully escaped.
		/// </summary>
		public static string EscapeForCommandLineShort(string text)
		{
			if (text == "")
			{
				return @"""""";
			}

			if (!text.Contains(@"""") && !text.Any(c => char.IsWhiteSpace(c)))
			{
				return text;
			}

			return EscapeForCommandLine(text);
		}

		/// <summary>
		/// Escapes each argument and joins them with single spaces; the Short form below quotes
		/// only where needed.
		/// </summary>
		public static string BuildCommandLine(IEnumerable<string> args)
		{
			return string.Join(" ", args.Select(arg => EscapeForCommandLine(arg)));
		}

		public static string BuildCommandLineShort(IEnumerable<string> args)
		{
			return string.Join(" ", args.Select(arg => EscapeForCommandLineShort(arg)));
		}

		/// <summary>
		/// Reads the first argument of a command line. 2n backslashes before a quote give n
		/// backslashes and toggle quoting; 2n+1 give n backslashes and a literal quote; backslashes
		/// elsewhere are literal. The first unquoted space ends the file name, and the rest, with
		/// leading spaces trimmed, is returned as the arguments, or "" when there is no such space.
		/// Example: "C:\Program Files\x.exe" -a gives C:\Program Files\x.exe and -a.
		/// </summary>
		public static Tuple<string, string> SplitCommandLineToFilenameAndArgs(string cmdLine)
		{
			var filename = new StringBuilder();

			var backslashes = 0;
			var inQuotedString = false;

			for (int i = 0; i < cmdLine.Length; ++i)
			{
				char c = cmdLine[i];

				if (c == '\\') // Backslashes
					backslashes++;
				else if (c == '"') // Quotes
				{
					// Half of the pending backslashes are literal; an odd count means the last one
					// escapes the quote.
					filename.Append('\\', backslashes / 2);

					if (backslashes % 2 == 1) // Escaped?
						filename.Append('"');
					else // End/start quoted string
						inQuotedString = !inQuotedString;

					backslashes = 0;
				}
				else
				{
					if (!inQuotedString && c == ' ') // Not inside quoted string and c is a space?
						return Tuple.Create(filename.ToString(), cmdLine.Substring(i + 1).TrimStart(' '));

					filename.Append('\\', backslashes);
					filename.Append(c); 

					backslashes = 0;
				}
			}

			// Flushes backslashes that end the input, since no later character triggered their
			// output.
			filename.Append('\\', backslashes);

			return Tuple.Create(filename.ToString(), "");
		}

        /// <summary>
        /// Picks the largest unit that the size reaches, in steps of 1024: bytes with no decimals,
        /// kB with two, and MB and GB with three, in the current culture. Example: 1536 bytes gives
        /// 1536 / 1024 = 1.5, shown as "1.50 kB" in a culture with a '.' decimal separator.
        /// </summary>
        public static string FormatFileSize(long size)
        {
            var fSize = (double)size;

            if (size < 1024L) return $"{size:N0} B";
            if (size < (1024L*1024L)) return $"{fSize/1024.0:N2} kB";
            if (size < (1024L *1024L * 1024L)) return $"{fSize / (1024.0 * 1024.0):N3} MB";
            if (size >= (1024L *1024L * 1024L)) return $"{fSize / (1024.0 * 1024.0 * 1024.0):N3} GB";
            return " ----- ";
        }

		/// <summary>
		/// Converts through UTF-16 bytes to ASCII with Encoding.Convert. The default fallback of
		/// Encoding.ASCII replaces each non-ASCII character with '?', so "æble" becomes "?ble".
		/// </summary>
		public static string Unicode2Ascii(string unicodeString)
		{
			// ASCII is a strict subset of US-ASCII, so we can choose either one!
			Encoding ascii = Encoding.ASCII;
			// Unicode is another way to say UTF-16
			Encoding unicode = Encoding.Unicode;

			// Do translation
			byte[] unicodeBytes = unicode.GetBytes( unicodeString );
			byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

			char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
			ascii.GetChars( asciiBytes, 0, asciiBytes.Length, asciiChars, 0 );
			return new string( asciiChars );
		}

        /// <summary>
        /// Turns first character of text (to uppercase) if there's any text at all.
        /// </summary>
        /// <param name="text">Text to work on.</param>
        /// <returns>Text with first letter to uppercase.</returns>
		public static string ToUpperFirst(this string text)
		{
			// Upper-cases only the first character, using the current culture; a null text throws
			// because Length is read directly.
			if (text.Length < 1)
				return text;
			return text.Substring(0, 1).ToUpper() + text.Substring(1);
		}

		/// <summary>
		/// Upper-cases the first character of each part between delimiters and rebuilds the text,
		/// then cuts off the trailing delimiter the loop adds. Example: ("new-york", '-') gives
		/// "New-York".
		/// </summary>
		public static string ToUpperFirst(string text, char delimiter)
		{
			if (text.IndexOf(delimiter) < 0)
				return ToUpperFirst(text);

			string[] parts = text.Split(delimiter);
			string res = "";
			foreach (string s in parts)
				res += ToUpperFirst(s) + delimiter;
			return res.Substring(0, res.Length - 1);
		}

		/// <summary>
		/// Applies each delimiter in turn, so ("a b-c", [' ', '-']) gives "A B-c" after the space
		/// and "A B-C" after the dash.
		/// </summary>
		public static string ToUpperFirst(string text, char[] delimiters)
		{
			foreach (char c in delimiters)
				text = ToUpperFirst(text, c);
			return text;
		}

        public static string ToLowerFirst(this string text)
        {
            if (text.Length < 1)
                return text;
            return text.Substring(0, 1).ToLower() + text.Substring(1);
        }

		/// <summary>
		/// Null text gives null, null delimiters return the text unchanged, and a single character
		/// is upper-cased. Longer text changes only when it starts with two letters that are not
		/// already upper then lower. It is then lower-cased, and each delimited part gets an
		/// upper-case first letter. Example: "NEW YORK" gives "New York", while "New YORK" and
		/// "1abc" come back unchanged.
		/// </summary>
		public static string Capitalize(string text, char[] delimiters)
		{
			if (text == null)
				return null;

			if (delimiters == null)
				return text;

			if (text.Length <= 1)
				return text.ToUpper();

            if (char.IsLetter(text[0]) && char.IsLetter(text[1]))
            {
                if (char.IsUpper(text[0]) && char.IsLower(text[1]))
                    return text;
            }
            else
                return text;

            text = ToUpperFirst(text.ToLower(), delimiters);
			return text;
		}

		public static string Capitalize(string text, char delimiter)
		{
			return Capitalize(text, new char[] { delimiter });
		}

		public static string Capitalize(string text)
		{
			return Capitalize(text, " ".ToCharArray());
		}

		/// <summary>
		/// Localizer behind every user-facing message here; it passes the text and format arguments
		/// to FileLocalizer.Default.Localize.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = (str, args) =>
		    FileLocalizer.Default.Localize(str, args);
		#region RegExp C# helpers

		/// <summary>
		/// True only when haystack is non-empty and contains every needle under the given
		/// comparison; with no needles, any non-empty haystack gives true.
		/// </summary>
		public static bool FindInString(string haystack, StringComparison stringComparisonOption, params string[] needles)
		{
			return !string.IsNullOrEmpty(haystack)
			       && Array.TrueForAll(needles, n => haystack.IndexOf(n, stringComparisonOption) >= 0);
		}

		/// <summary>
		/// Censors a string, so that only the start- and end-chars are shown, and the rest is replaced by "*" chars.
		/// For example, "12345678" with shownStartChars=2, shownEndChars=3 will return "12***678".
		/// </summary>
		/// <param name="s">the string clean</param>
		/// <param name="shownStartChars">number of start chars to show</param>
		/// <param name="shownEndChars">number of end chars to show</param>
		/// <returns></returns>
		public static string CensorMiddlePartOfString(string s, int shownStartChars, int shownEndChars)
		{
			string cencoredCode = "";

			for (int i = 0; i < shownStartChars && i < s.Length; i++)
			{
				cencoredCode += s[i];
			}

			// The middle loop runs only while i is below Length - shownEndChars, so a string no
			// longer than the shown parts gets no asterisks.
			for (int i = shownStartChars; i < s.Length - shownEndChars; i++)
			{
				cencoredCode += "*";
			}

			for (int i = s.Length - shownEndChars < 0 ? 0 : s.Length - shownEndChars; i < s.Length; i++)
			{
				cencoredCode += s[i];
			}

			return cencoredCode;
		}

		/// <summary>
		/// null and "" count as equal. Otherwise the strings are compared ignoring case under the
		/// invariant culture, so "Abc" equals "aBC", while null against a non-empty string gives
		/// false.
		/// </summary>
		public static bool AreSameNullAsEmpty(string a, string b)
		{
			if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
			{
				return true;
			}

			if (a == null || b == null)
			{
				return false;
			}

			return a.Equals(b, StringComparison.InvariantCultureIgnoreCase);
		}


		/// <summary>
		/// Returns true if 'path' is same or below 'baseDirPath'
		/// </summary>
		public static bool IsSubPathOf(string path, string baseDirPath)
		{
			// Both paths get '/' turned into '\' and a trailing '\' before Path.GetFullPath, so
			// the prefix test compares whole folder names. C:\Data\Sub is below C:\Data, but
			// C:\DataX is not, because "C:\DataX\" does not start with "C:\Data\". Case is
			// ignored.
			string normalizedPath = Path.GetFullPath(WithEnding(path.Replace('/', '\\'), @"\"));
			string normalizedBaseDirPath = Path.GetFullPath(WithEnding(baseDirPath.Replace('/', '\\'), @"\"));

			return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// returns the string 'str' if str ends with 'ending'
		/// or str + ending if not.
		/// </summary>
		public static string WithEnding(string str, string ending)
		{
			// Appends the shortest tail of ending that makes str end with ending, so an overlap is
			// reused: ("abc", "cd") gives "abcd", ("abcd", "cd") stays "abcd", and a null str
			// gives ending.
			if (str == null)
				return ending;

			string result = str;

			// Right() is 1-indexed, so include these cases
			// * Append no characters
			// * Append up to N characters, where N is ending length
			for (int i = 0; i <= ending.Length; i++)
			{
				string tmp = result + Right(ending, i);
				if (tmp.EndsWith(ending))
					return tmp;
			}

			return result;
		}

		/// <summary>
		/// Gets the rightmost characters or the entire string if length
		/// is greater or equal to the number of characters
		/// </summary>
		/// <param name="value">string to get right side of.</param>
		/// <param name="length">allowed number of rightmost characters</param>
		public static string Right(string value, int length)
		{
			// Returns the last length characters, or the whole value when length is at least its
			// length. A null value or a negative length throws. Example: ("abcdef", 2) gives "ef".
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (length < 0)
			{
				throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");
			}

			return (length < value.Length) ? value.Substring(value.Length - length) : value;
		}
		#endregion
	}
}
