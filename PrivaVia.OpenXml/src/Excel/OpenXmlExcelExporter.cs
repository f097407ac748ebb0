/*
 * Turns a DataTable into the bytes of an .xlsx workbook through OpenXmlExcelWrapper, either as a
 * new workbook with one sheet or written into a named sheet of a template, and can write those
 * bytes to a file. Save must run before GetAsByteArray, because closing the document is what
 * flushes the package into the wrapper's stream.
 */
using PrivaVia.OpenXML;
using System.Data;
using System.IO;

namespace PrivaVia.OpenXml.Excel
{
	public class OpenXmlExcelExporter : IExcelExporter
	{
		public byte[] ToByteArray(DataTable dataTable, string sheetName)
		{
			using var package = new OpenXmlExcelWrapper();
			package.AddSheet(sheetName);
			package.WriteDataTableToSheet(dataTable, sheetName);
			package.Save();

			return package.GetAsByteArray();
		}

		/// <summary>
		/// The template must already contain a sheet named sheetName, otherwise
		/// WriteDataTableToSheet throws ArgumentException.
		/// </summary>
		public byte[] ToByteArray(byte[] template, DataTable dataTable, string sheetName)
		{
			using var package = new OpenXmlExcelWrapper(template);
			package.WriteDataTableToSheet(dataTable, sheetName);
			package.Save();

			return package.GetAsByteArray();
		}

		public void SaveToFile(DataTable dataTable, string sheetName, string filePath)
		{
			using (var fileStream = new FileStream(filePath, FileMode.Create))
			{
				var fileBytes = ToByteArray(dataTable, sheetName);
				fileStream.Write(fileBytes, 0, fileBytes.Length);
			}
		}

		public void SaveToFile(byte[] template, DataTable dataTable, string sheetName, string filePath)
		{
			using (var fileStream = new FileStream(filePath, FileMode.Create))
			{
				var fileBytes = ToByteArray(template, dataTable, sheetName);
				fileStream.Write(fileBytes, 0, fileBytes.Length);
			}
		}
	}
}
