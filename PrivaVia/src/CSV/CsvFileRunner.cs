/*
 * Reads the whole input file into memory with the chosen encoding and hands its lines to a
 * CsvLineRunner, which runs the line handler on each line and returns the lines it could not
 * handle. Those lines are then written to the output file, which is recreated on every run. When a
 * header is declared and at least one line failed, the original first line is written above them.
 * Progress events from the line runner are passed on through this runner's own event while Run is
 * executing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PrivaVia.Log;

namespace PrivaVia.CSV
{
  public class CsvFileRunner : ICsvRunner
	{
		public event CsvRunProgressedHandler CsvRunProgressed;
    private string _inputFile;
    private string _outputFile;
    private Encoding _encoding;
    private CsvLineHandler _lineHandler;
    private IFormatProvider _cultureProvider;
    private char[] _separators;
    private string _quotesInsideQuotes;
    private bool _allowQuotesInNonQuotedString;
    private bool _hasHeader;
    private int _columnCount;

    public CsvFileRunner(string inputFile, string outputFile, Encoding encoding, IFormatProvider cultureProvider, CsvLineHandler lineHandler, char[] separators = null, string quoteInsideQuotes = "", bool allowQuotesInNonQuotedString = true, bool hasHeader = false, int columnCount = 0)
    {
      _inputFile = inputFile;
      _outputFile = outputFile;
      _encoding = encoding;
      _lineHandler = lineHandler;
      _cultureProvider = cultureProvider;
      _separators = separators;
      _quotesInsideQuotes = quoteInsideQuotes;
      _allowQuotesInNonQuotedString = allowQuotesInNonQuotedString;
      _hasHeader = hasHeader;
      _columnCount = columnCount;
      // Runs after every field is assigned, because it reads the input path, output path and
      // encoding.
      SetDefaults();
    }

    private void SetDefaults()
    {
      if (string.IsNullOrEmpty(_inputFile))
        throw new ArgumentException("inputFile must be set");

      if (string.IsNullOrEmpty(_outputFile))
        _outputFile = Path.ChangeExtension(_inputFile, string.Format(".output{0}", Path.GetExtension(_inputFile)));

      if (_encoding == null)
        _encoding = Encoding.Default;
    }

    public List<string> Run()
    {
      // The full list is kept so that the header, allLines[0], can be copied to the output
      // afterwards.
      List<string> allLines = File.ReadLines(_inputFile, _encoding).ToList();
			CsvLineRunner lineRunner = new CsvLineRunner(allLines, _lineHandler, _cultureProvider, _separators, _quotesInsideQuotes, _allowQuotesInNonQuotedString, _hasHeader, _columnCount);
			lineRunner.CsvRunProgressed += DoCsvRunProgressed;
      List<string> unhandled = lineRunner.Run();

      // Leftover output from an earlier run is removed, so a run where every line succeeds still
      // leaves an empty output file.
      File.Delete(_outputFile);
      if (_hasHeader && unhandled.Count > 0)
      {
        // The header is copied only when something failed; a clean run writes no header line.
        File.WriteAllLines(_outputFile, new List<string> { allLines[0] }.ToArray(), _encoding);
        File.AppendAllLines(_outputFile, unhandled, _encoding);
      }
      else
        File.WriteAllLines(_outputFile, unhandled, _encoding);

			lineRunner.CsvRunProgressed -= DoCsvRunProgressed;

      return unhandled;
    }

		/// <summary>
		/// Passes the line runner's arguments through unchanged, and only when this runner has
		/// subscribers.
		/// </summary>
		private void DoCsvRunProgressed(int numHandled, int numErrors, TimeSpan timeElapsed, string formatted)
		{
			if (CsvRunProgressed != null)
				CsvRunProgressed(numHandled, numErrors, timeElapsed, formatted);
		}
	}
}
