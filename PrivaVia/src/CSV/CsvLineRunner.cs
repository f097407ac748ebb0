using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using PrivaVia.Log;

namespace PrivaVia.CSV
{
  public class CsvLineRunner : ICsvRunner
  {
    private List<string> _lines;
    private CsvLineHandler _lineHandler;
    private DateTime _startTime;
    private IFormatProvider _cultureProvider;
    private Regex _csvLineSplitRegexObject;
    private char[] _separators;
    private string _quoteInsideQuotes;
    private static ILog logger = LogManager.GetLogger(typeof(CsvLineRunner));
    public event CsvRunProgressedHandler CsvRunProgressed;

    private bool _hasHeader;

    /// <summary>
    /// columnCount = 0 indicates no enforcement
    /// </summary>
    private int _columnCount;

    public CsvLineRunner(List<string> lines, CsvLineHandler lineHandler, IFormatProvider cultureProvider = null, char[] separators = null, string quoteInsideQuotes = "", bool allowQuotesInNonQuotedString = true, bool hasHeader = false, int columnCount = 0)
    {
      _lines = lines;
      _lineHandler = lineHandler;
      _cultureProvider = cultureProvider ?? CultureInfo.CurrentCulture;
      _separators = separators;
      // The quote replacement is used only with custom separators; otherwise it stays null and
      // CsvLine replaces nothing.
      if ((separators != null) && !string.IsNullOrEmpty(quoteInsideQuotes))
        _quoteInsideQuotes = quoteInsideQuotes;
      _hasHeader = hasHeader;
      _csvLineSplitRegexObject = null;
      _columnCount = columnCount;
      if (separators != null)
      {
        string separatorList = "";
        foreach (char s in separators)
          separatorList = separatorList + s.ToString();

        // The sequence is inserted as a regex pattern. With "" a quoted field "a""b" captures
        // a""b, which CsvLine turns into a"b.
        string quots = string.Format(@"({0})|", quoteInsideQuotes);
        // When quotes are not allowed, '"' is excluded from unquoted fields, so such a field does
        // not match and is dropped.
        string quotsOutside = allowQuotesInNonQuotedString ? "" : "\"";
        string _csvLineSplitRegexString = @"(?<=^|[" + separatorList + @"])" +                       // preceded by the beginning of a line or a separator
           @"(((?:"")(?<field>(" + quots + @"[^""])*)(?:""))|((?<!"")(?<field>[^" + separatorList + quotsOutside + @"]*)(?!"")))" +  // optionally quoted field
           @"(?=[" + separatorList + @"]|$)";                    // followed by a separator or end of line

        _csvLineSplitRegexObject = new Regex(_csvLineSplitRegexString, RegexOptions.Compiled);
      }
    }

    public List<string> Run()
    {
      List<string> unhandled = new List<string>(_lines.Count);
      // Starting at -1 keeps the header out of the handled count, but the header line is still
      // passed to the handler.
      int numHandled = _hasHeader ? -1 : 0;
      _startTime = DateTime.Now;
      int p = 0;
      int i = -1;
      try
      {
        foreach (var line in _lines)
        {
          i++;
          // Empty lines are skipped without advancing p or the counts.
          if (string.IsNullOrEmpty(line)) continue;

          // p is passed as a zero-based line number.
          var csvLine = new CsvLine(line, _cultureProvider, _csvLineSplitRegexObject, p, _quoteInsideQuotes);
          try
          {
            _lineHandler(csvLine);
          }
          catch (CsvException csvLineException)
          {
            // Adds original line, generating error description in a new column indicating the error
            // and new column with error message.
            char separator = (_separators != null && _separators.Length > 0) ? _separators[0] : ';';
            string errorColumn = string.Empty;

            // Due to enforced _columnCount columns might have been added to line
            // Need to account for this when adding error columns to it (causing more columns)
            if (csvLine.FieldCount < _columnCount)
            {
              errorColumn = new string(separator, _columnCount - csvLine.FieldCount);
            }

            string outputLine = string.Format("{0}{1}{2}\"{3}\"", line.Trim(), errorColumn, separator, csvLineException.Message);
            unhandled.Add(outputLine);
          }
          DoCsvRunProgressed(++numHandled, unhandled.Count);
          p++;
        }
      }
      catch (Exception ex)
      {
        logger.Error("Unhandled error during csv file processing, trying to collect unprocessed entries in output file...", ex);
        try
        {
          // Adds one to the error count for the line that threw.
          DoCsvRunProgressed(numHandled, unhandled.Count + 1);

          // Handle header issue
          if (_hasHeader && (p == 0))
            i++;

          // Make sure that last line where error occured will be
          // counted even though its not handled yet..
          int numLines = this._lines.Count;
          // The line that failed and every later line are copied unchanged, without an error
          // column.
          while (i < numLines)
          {
            unhandled.Add(this._lines[i]);
            i++;
          }
        }
        catch
        {
          logger.Fatal("Failed collecting unprocessed entries in output file. Output file NOT GENERATED. Need to rerun with original file.");
          // Rethrows with the original stack, so the caller gets no partial output.
          throw;
        }
      }
      return unhandled;
    }

    private void DoCsvRunProgressed(int numHandled, int numErrors)
    {
      if (CsvRunProgressed != null)
      {
        var timeElapsed = DateTime.Now - _startTime;
        // For example: "12 item(s) handled in 0.00:01:05 - 2 failed." after 65 seconds.
        var formatted = string.Format("{0} item(s) handled in {1:d\\.hh\\:mm\\:ss} - {2} failed.", numHandled, timeElapsed, numErrors);
        CsvRunProgressed(numHandled, numErrors, timeElapsed, formatted);
      }
    }
  }
}
