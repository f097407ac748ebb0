using System;
using System.Collections.Generic;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using System.Configuration;

namespace PrivaVia.PdfGenerator.Tools
{
  /// <summary>
  /// Class to generate dummy PDF documents when docafter conversion fails.
  /// </summary>
  public class DummyPdfWriter
  {
    private static Dictionary<string, string> _exceptionMap;

    static DummyPdfWriter()
    {
      LoadExceptionMap();
    }

    private static void LoadExceptionMap()
    {
      _exceptionMap = new Dictionary<string, string>();
      var exceptionsWithConversionMessages = ConfigurationManager.AppSettings["errorMessages"];
      if (String.IsNullOrEmpty(exceptionsWithConversionMessages))
        return;

      // The setting holds entries separated by '#', each written as "message text;dummy text". For
      // example, "timeout;Took too long#locked;File is locked" gives two keys. Anything after a
      // second ';' in an entry is ignored.
      var exceptionMessagePairs = exceptionsWithConversionMessages.Split('#');
      var errorMessage = ConfigurationManager.AppSettings["errorMessages"];
      if (String.IsNullOrEmpty(errorMessage))
        return;

      foreach (var exceptionMessagePair in exceptionMessagePairs)
      {
        var pair = exceptionMessagePair.Split(';');
        // Entries without a ';' are skipped rather than failing the static constructor.
        if (pair.Length < 2)
          continue;

        // Keys are lowercased so matching ignores case. A later entry with the same key replaces
        // an earlier one.
        _exceptionMap[Normalize(pair[0])] = pair[1];
      }
    }

    private static ILog _logger = LogManager.GetLogger(typeof(DummyPdfWriter));

    /// <summary>
    /// Attempts to write a dummy pdf based on the type of exception inside the supplied exception.
    /// Also checks the inner exception message for the actual dummy message.
    /// </summary>
    /// <param name="e">Original excepton thrown during pdf conversion</param>
    /// <returns>Returns true if the exception inside the supplied exception is handled.</returns>
    public static bool TryHandleException(Exception e, Action<string> createPdfCallback = null)
    {
      try
      {
        // Get the message based on the type of exception
        var messageForException = GetMessageForException(e);

        if (String.IsNullOrEmpty(messageForException))
          return false;

        // Generate a dummy message if the exception is known
        WriteDummyPDF(messageForException, createPdfCallback);

        return true;
      }
      catch (Exception gex)
      {
        _logger.Warn("Exception generating dummy PDF. Will be ignored.", gex);
        return false;
      }
    }

    private static string GetMessageForException(Exception ex)
    {
      if (ex == null)
        return null;

      // A KnownPdfConversionException supplies its own text and skips the configured map.
      if (ex is KnownPdfConversionException)
        return (ex as KnownPdfConversionException).LocalizedMessage;

      // The outer exception is checked against every key before its inner exception. If several
      // keys match, the first one in dictionary enumeration order wins.
      foreach (var errormap in _exceptionMap)
      {
        if (ExceptionMatches(ex, errormap.Key))
          return errormap.Value;
      }

      // Walks down the InnerException chain. It ends with null when no exception in the chain
      // matches.
      return GetMessageForException(ex.InnerException);
    }

    private static bool ExceptionMatches(Exception ex, string normalizedMessage)
    {
      if (ex == null)
        return false;

      var message = Normalize(ex.Message);

      return message.Contains(normalizedMessage);
    }

    private static string Normalize(string str)
    {
      // A null message becomes an empty string so Contains can be called on it.
      return (str ?? String.Empty).ToLower();
    }

    private static LocalizeFormatDelegate _ =
      FileLocalizer.Default.Localize;

    private static void WriteDummyPDF(string dummyText, Action<string> createPdfCallback)
    {
            const string HTML_TEMPLATE = @"
<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.1//EN"" ""http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
  <head>
    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" />
    <title>PDF</title>
    <style type=""text/css"">
      body
      {{
        font-family: Helvetica, sans-serif;
        font-size: 1.6em;
      }}
    </style>
  </head>
  <body>
{0}
  </body>
</html>";

        // Braces in the template are doubled because of string.Format. The text is HTML-encoded so
        // '<' or '&' in a message shows as text instead of markup.
        var html = string.Format(
           HTML_TEMPLATE,
           System.Net.WebUtility.HtmlEncode(dummyText));

        createPdfCallback.Invoke(html);
    }
  }
}
