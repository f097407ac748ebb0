/*
 * Declares the delegates and the runner contract for CSV processing: a handler for each CsvLine, a
 * progress callback, and a Run that returns a list of strings.
 */
using System.Collections.Generic;

namespace PrivaVia.CSV
{
   #region Delegates

   public delegate void CsvLineHandler(CsvLine line);

   /// <summary>
   /// Progress reports the handled and error counts, the elapsed time and a formatted text.
   /// </summary>
   public delegate void CsvRunProgressedHandler(int numHandled, int numErrors, System.TimeSpan timeElapsed, string formatted);

   #endregion

   #region Interfaces

   public interface ICsvRunner
   {
      #region Members

      event CsvRunProgressedHandler CsvRunProgressed;

      #endregion

      #region Methods

      List<string> Run();

      #endregion
   }

   #endregion
}
