using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.OpenXML
{
   /// <summary>
   /// Reads workbook bytes supplied by the caller. No file path is involved.
   /// </summary>
   public interface IExcelReader
   {
      /// <summary>
      /// Gets the available columns in the conifgured sheet in the excel template.
      /// </summary>
      IEnumerable<string> GetSheetColumns(Byte[] excelDocument, string sheetName);
   }
}
