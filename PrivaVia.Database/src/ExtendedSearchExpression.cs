/*
 * Turns free-text search input into a cleaned, space-separated search string. A regex splits out
 * quoted phrases and bare words, noise words are dropped, and phrases keep their quotes. The
 * noise-word table is loaded once from the file named by the NoiseWordFile app setting and is
 * shared by all instances. The static helpers join terms with "and" and map user wildcards to LIKE
 * syntax.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.Utility;

namespace PrivaVia.Database
{
  /// <summary>
  /// Håndterer udvidede søgemuligheder i input strenge.
  /// F.eks. kan man angive "Enestue, Lejlighed" til at søge på: 'Enestue' or 'Lejlighed'. 
  ///        eller: "Enestue, Lejlighed" and "Lys 20kvm".
  /// </summary>
  public class ExtendedSearchExpression
  {
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private string _inputString = null;
    private string _searchString = null;

    /// <summary>
    /// Each match is either a double-quoted phrase or a run of characters other than &amp;, comma,
    /// semicolon, whitespace and quote. The word alternative can also match empty, so callers skip
    /// zero-length matches.
    /// </summary>
    private static Regex _tokenizer =
      new Regex("\"(?<sentence>[^\"]*)\"|(?<word>[^\\&,;\\s\"]*)", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.ExplicitCapture);
    private static Hashtable IgnoreWords = null;

    private static void InitIgnoreWords()
    {
      if (IgnoreWords == null)
      {
        Regex words = new Regex("([^\\s]+)");

        IgnoreWords = new Hashtable();
        IgnoreWords.Add(",", "x"); // && shouldn't be ignored
        IgnoreWords.Add(";", "x");
        IgnoreWords.Add("-", "x");
        if (ConfigurationManager.AppSettings["NoiseWordFile"] != null)
        {
          using (StreamReader reader = File.OpenText(ConfigurationManager.AppSettings["NoiseWordFile"]))
          {
            String line = "";
            while ((line = reader.ReadLine()) != null)
            {
              MatchCollection m1 = words.Matches(line);
              // A word already present is skipped because Hashtable.Add would throw on a duplicate
              // key.
              for (int ab=0; ab<m1.Count; ab++)
              {
                if (IgnoreWords[m1[ab].Value] == null)
                  IgnoreWords.Add(m1[ab].Value, "x");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Strips the outer quotes, drops noise words inside the phrase and rejoins the rest with
    /// single spaces. For example, "the blue house" with "the" ignored becomes "blue house", still
    /// quoted. A phrase made only of noise words gives an empty string, which the caller skips.
    /// </summary>
    private static string FixSentence(string sentence)
    {
      String s = sentence.Substring(1, sentence.Length - 2);
      StringBuilder sb = new StringBuilder(sentence.Length);
      Regex words = new Regex("([^\\s]+)");
      MatchCollection m1 = words.Matches(s);
      for (int ab = 0; ab < m1.Count; ab++)
      {
        if (IgnoreWords[m1[ab].Value] != null)
          continue;

        if (sb.Length > 0)
          sb.Append(" ");
        sb.Append(m1[ab].Value);
      }
      if (sb.Length > 0)
        return String.Format("\"{0}\"", sb.ToString());
      else
        return "";
    }

    /// <summary>
    /// constructor for the ExtendedSearchExpression class
    /// </summary>
    /// <param name="inputString"> the input string to be tokenized and encapsulated </param>
    public ExtendedSearchExpression(string inputString)
    {
      _searchString = "";
      _inputString = inputString;

      StringBuilder sb = new StringBuilder(inputString.Length);

      InitIgnoreWords();

      // Tokenize input string
      MatchCollection m1 = _tokenizer.Matches(inputString);
      for (int ab = 0; ab < m1.Count; ab++)
      {
        string w = m1[ab].Value;

        if (w.StartsWith("\"") && w.EndsWith("\""))
          w = FixSentence(w);

        if (w.Length == 0)
          continue;
        if (IgnoreWords[w.ToLower()] != null)
          continue;

        if (sb.Length != 0)
          sb.Append(" ");
        sb.Append(w);
      }
      _searchString = sb.ToString();

      // Non-empty input that reduces to nothing, such as only noise words or separators, is
      // treated as a format error.
      if (String.IsNullOrEmpty(_searchString) && !String.IsNullOrEmpty(inputString))
      {
        throw new FormatException(_("One of the identified items was in an invalid format."));
      }
    }

    public static string FormatSearchString(string inputString)
    {
      MatchCollection m1 = _tokenizer.Matches(inputString);
      StringBuilder sb = new StringBuilder();
      for (int ab = 0; ab < m1.Count; ab++)
      {
        string cur = m1[ab].Value;
        if (cur.Length == 0)
          continue;

        String next;
        // Index ab+2 skips the empty match the tokenizer yields right after each word, so
        // single-spaced "red car" becomes "red and car ". A next term of one character gets no
        // "and".
        if (ab < (m1.Count - 2))
          next = m1[ab + 2].Value;
        else
          next = "";

        if (!cur.Equals("and") && !cur.Equals("or") && !cur.Equals("not") && next.Length > 1
          && !next.Equals("and") && !next.Equals("or"))
        {
          sb.Append(cur + " and ");
        }
        else
          sb.Append(cur + " ");

      }
      return sb.ToString();
    }

    public static string FixSentenceForLikeOperator(string txt)
    {
      // Literal % and _ are bracketed before * and ? are mapped to their LIKE equivalents, so
      // "50%_a*" becomes "50[%][_]a%". If ? were replaced first, the _ it produces would then be
      // bracketed.
      txt = txt.Replace("%", "[%]");
      txt = txt.Replace("*", "%");
      txt = txt.Replace("_", "[_]");
      txt = txt.Replace("?", "_");

      return txt;
    }


    public string InputString
    {
      get { return _inputString; }
    }

    /// <summary>
    /// The tokenized search string.
    /// </summary>
    public string SearchString
    {
      get { return _searchString; }
    }
  }
}
