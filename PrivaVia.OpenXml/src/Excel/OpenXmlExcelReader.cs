/*
 * Returns the header names in the first row of a named sheet of a workbook given as bytes; an
 * unknown sheet name throws ArgumentException.
 */
using PrivaVia.OpenXML;
using System.Collections.Generic;

namespace PrivaVia.OpenXml.Excel
{
  public class OpenXmlExcelReader : IExcelReader
  {
    public IEnumerable<string> GetSheetColumns(byte[] excelDocument, string sheetName)
    {
      var package = new OpenXmlExcelWrapper(excelDocument);
      var result = package.GetSheetColumns(sheetName);

      return result;
    }
  }
}
