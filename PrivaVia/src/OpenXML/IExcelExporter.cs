/*
 * Exports a DataTable to a named sheet, either as a byte array or to a file path, optionally
 * starting from a template workbook passed as bytes.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.OpenXML
{
   public interface IExcelExporter
   {
      byte[] ToByteArray(DataTable dataTable, string sheetName);

      byte[] ToByteArray(byte[] template, DataTable dataTable, string sheetName);

      void SaveToFile(DataTable dataTable, string sheetName, string filePath);

      void SaveToFile(byte[] template, DataTable dataTable, string sheetName, string filePath);
   }
}
