/*
 * Exports DataTables to workbooks and reads them back, both through the library's reader and
 * directly through the Open XML SDK via ReadRows.
 */
using System.Data;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PrivaVia.OpenXml.Excel;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    public class ExcelExportTests
    {
        /// <summary>
        /// Returns each row of the single worksheet as an array of raw cell texts, with null where
        /// a cell has no value. Single throws if the workbook holds more than one sheet.
        /// </summary>
        static List<string[]> ReadRows(byte[] workbook)
        {
            using (var doc = SpreadsheetDocument.Open(new MemoryStream(workbook), false))
            {
                var sheet = doc.WorkbookPart.WorksheetParts.Single().Worksheet;
                return sheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text).ToArray()).ToList();
            }
        }

        [Fact]
        public void Rows_exported_to_an_Excel_file_are_read_back_with_their_header()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Columns.Add("Amount", typeof(decimal));
            table.Rows.Add("Anna", 3, 1.5m);
            // The second name ends in a control character, and the expected row shows it dropped
            // from the exported text.
            table.Rows.Add("Bo\u0001", 4, 2m);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                new OpenXmlExcelExporter().SaveToFile(table, "Data", path);
                var bytes = File.ReadAllBytes(path);

                Assert.Equal(new[] { "Name", "Count", "Amount" }, new OpenXmlExcelReader().GetSheetColumns(bytes, "Data"));
                // Skip(1) passes over the header row. The numbers come back as their stored text,
                // '1.5' and '2'.
                Assert.Equal(new[] { new[] { "Anna", "3", "1.5" }, new[] { "Bo", "4", "2" } }, ReadRows(bytes).Skip(1));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Export_into_a_template_follows_the_template_columns_and_appends_the_others()
        {
            var header = new DataTable();
            foreach (var name in new[] { "Name", "Count", "Amount" })
                header.Columns.Add(name);
            // The template is a workbook whose sheet 'Data' holds only the header row Name, Count,
            // Amount.
            var template = new OpenXmlExcelExporter().ToByteArray(header, "Data");

            var table = new DataTable();
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Extra", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1.5m, "x", "Anna");

            // Columns follow the template's order. 'Count', which the table lacks, gets an empty
            // cell, and 'Extra', which the template lacks, is appended after the template's
            // columns.
            var rows = ReadRows(new OpenXmlExcelExporter().ToByteArray(template, table, "Data"));

            Assert.Equal(new[] { new[] { "Name", "Count", "Amount", "Extra" }, new[] { "Anna", "", "1.5", "x" } }, rows);
            // A sheet name the template does not contain makes the export throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new OpenXmlExcelExporter().ToByteArray(template, table, "Other"));
        }
    }
}
