/*
 * Holds one SpreadsheetDocument open for editing, backed by its own MemoryStream for the
 * new-workbook and byte-array constructors, or by a file for the path constructor. Each
 * constructor first rebuilds the styles part with a date-time cell format and hands its index to
 * CellCreator, which then builds the cells that WriteDataTableToSheet writes. Sheets are found by
 * name through the workbook's Sheet entries and their worksheet parts, and a sheet's first row
 * serves as its header. Callers edit, call Save to close the package into the stream, then read
 * the bytes with GetAsByteArray before Dispose.
 */
using PrivaVia.Functional;
using PrivaVia.Linq;
using PrivaVia.Utility;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace PrivaVia.OpenXml.Excel
{
  public class OpenXmlExcelWrapper : IDisposable
  {
    private WorkbookPart WorkbookPart => Document.WorkbookPart;
    private CellCreator CellCreator { get; } = new CellCreator();

    /// <summary>
    /// Receives the package bytes; it stays empty for the path constructor, so GetAsByteArray then
    /// returns an empty array.
    /// </summary>
    private readonly MemoryStream stream;
    private SpreadsheetDocument Document;

    public OpenXmlExcelWrapper()
    {
      stream = new MemoryStream();

      Document = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);

      var workbookPart = Document.AddWorkbookPart();
      workbookPart.Workbook = new Workbook();

      SetExcelStyle(WorkbookPart);
    }

    public OpenXmlExcelWrapper(string filePath)
    {
      stream = new MemoryStream();

      // The file itself is opened for editing, so Save writes back to that file rather than to
      // stream.
      Document = SpreadsheetDocument.Open(filePath, true);

      SetExcelStyle(WorkbookPart);
    }

    public OpenXmlExcelWrapper(byte[] fileBytes)
    {
      stream = new MemoryStream();
      // The bytes are copied into an empty, growable stream rather than wrapped, so the package
      // can be rewritten larger than the input and the caller's array is left untouched; rewinding
      // lets Open read from the start.
      stream.Write(fileBytes, 0, fileBytes.Length);
      stream.Position = 0;

      Document = SpreadsheetDocument.Open(stream, true);

      SetExcelStyle(WorkbookPart);
    }

    /// <summary>
    /// Reuses the existing Stylesheet when there is one or builds a minimal one, finds or adds the
    /// date-time cell format, then replaces the styles part with a fresh one holding that
    /// stylesheet. It runs in every constructor so CellCreator knows the date-time style index
    /// before any cell is made.
    /// </summary>
    private void SetExcelStyle(WorkbookPart workbookPart)
    {
      var stylesPart = workbookPart.WorkbookStylesPart;
      if (stylesPart == null)
      {
        stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
      }

      StyleSheetCreator styleSheetCreator;
      if (stylesPart.Stylesheet == null)
      {
        styleSheetCreator = new StyleSheetCreator();
      }
      else
      {
        styleSheetCreator = new StyleSheetCreator(stylesPart.Stylesheet);
      }

      var dateTimeStyleIndex = styleSheetCreator.AddDateTimeFormat();
      CellCreator.SetDateTimeStyleIndex(dateTimeStyleIndex);

      // Have to recreate because DocumentFormat.OpenXml hasn't implemented removing x:f
      workbookPart.DeletePart(workbookPart.WorkbookStylesPart);
      stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
      stylesPart.Stylesheet = styleSheetCreator.GetStylesheet();
    }

    /// <summary>
    /// Creates an empty worksheet part and registers it in the workbook's Sheets list under
    /// sheetName, creating the list if absent; names are not checked for duplicates, and
    /// GetSheetData would then find only the first match.
    /// </summary>
    public void AddSheet(string sheetName)
    {
      var worksheetPart = WorkbookPart.AddNewPart<WorksheetPart>();
      worksheetPart.Worksheet = new Worksheet(
        new SheetData());

      var sheets = Document.WorkbookPart.Workbook.GetFirstChild<Sheets>()
        ?? Document.WorkbookPart.Workbook.AppendChild(new Sheets());
      var sheet = new Sheet
      {
        Id = WorkbookPart.GetIdOfPart(worksheetPart),
        SheetId = GetNewSheetId(sheets),
        Name = sheetName
      };
      sheets.Append(sheet);
      WorkbookPart.Workbook.Save();
    }

    /// <summary>
    /// The next id is one above the highest SheetId, not the count: ids 1 and 4 give 5, and an
    /// empty list gives 1.
    /// </summary>
    private uint GetNewSheetId(Sheets sheets)
    {
      return (uint) (sheets.Elements<Sheet>().Any()
        ? sheets.Elements<Sheet>().Max(s => s.SheetId.Value) + 1
        : 1);
    }

    /// <summary>
    /// Only the first Row element is read; a cell without a value adds no name, so the result can
    /// be shorter than the row and lose column positions. Shared-string cells are resolved to their
    /// text, other cells give their raw CellValue text.
    /// </summary>
    public IEnumerable<string> GetSheetColumns(string sheetName)
    {
      var result = new List<string>();
      var sheetData = TryGetSheetData(sheetName);

      var firstRow = sheetData.Value.Elements<Row>().FirstOrDefault();
      if (firstRow == null)
      {
        return Enumerable.Empty<string>();
      }

      foreach (var cell in firstRow.Elements<Cell>())
      {
        Maybe<string> cellValue = cell.CellValue?.InnerText;

        if (cellValue.HasValue && cell.DataType?.Value == CellValues.SharedString)
        {
          cellValue = ExtractValueOfSharedString(cellValue.Value);
        }

        if (cellValue.HasValue)
        {
          result.Add(cellValue.Value);
        }
      }

      return result;
    }

    /// <summary>
    /// The cell value is an index into the shared string table: "3" gives the fourth
    /// SharedStringItem's text. A non-numeric value makes int.Parse throw, an index past the table
    /// makes ElementAt throw, and a workbook without a shared string part yields no value, so the
    /// cell is skipped.
    /// </summary>
    private Maybe<string> ExtractValueOfSharedString(string cellHeader)
    {
      var index = int.Parse(cellHeader);

      return WorkbookPart.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().ElementAt(index).InnerText;
    }

    /// <summary>
    /// Keeps the sheet's first row as the header, drops every other row, appends header cells for
    /// the table columns that WhereNot selects against the existing header names, then writes one
    /// row per DataRow.
    /// </summary>
    public void WriteDataTableToSheet(DataTable dataTable, string sheetName)
    {
      var documentData = TryGetSheetData(sheetName).Value;

      var columnNamesFromSheet = GetSheetColumns(sheetName);

      // move header row and clear children
      var headerRow = documentData.Elements<Row>().FirstOrDefault() ?? new Row();
      // This also detaches headerRow, which the SDK requires before it can be appended again
      // below; any data rows a template held are discarded.
      documentData.RemoveAllChildren<Row>();

      // only columns from excel sheet should be in extract.
      // they should appear in the order defined by the sheet.
      dataTable.ReorderColumns(columnNamesFromSheet);

      var columnsToInclude = dataTable.Columns.Cast<DataColumn>()
                                      .Select(Column => Column.ColumnName)
                                      .WhereNot(name => columnNamesFromSheet.Contains(name));

      foreach (var columnName in columnsToInclude)
      {
        var cell = this.CellCreator.Create(columnName);
        headerRow.AppendChild(cell);
      }

      documentData.AppendChild(headerRow);

      // add rows with data
      AddDataRows(documentData, dataTable.Rows);
    }

    private void AddDataRows(SheetData sheetData, DataRowCollection rows)
    {
      foreach (DataRow row in rows)
      {
        AddDataRow(row, sheetData);
      }
    }

    /// <summary>
    /// Cells follow ItemArray order, so a value sits under the header cell at the same position
    /// only when the header order matches the table's column order.
    /// </summary>
    private void AddDataRow(DataRow dataRow, SheetData sheetData)
    {
      var row = new Row();
      object[] itemArray = dataRow.ItemArray;

      foreach (var item in itemArray)
      {
        var cell = this.CellCreator.Create(item);
        row.AppendChild(cell);
      }

      sheetData.AppendChild(row);
    }

    /// <summary>
    /// Turns a missing sheet, or a worksheet without SheetData, into an ArgumentException naming
    /// the sheet, so callers can use the value directly.
    /// </summary>
    private Surely<SheetData> TryGetSheetData(string sheetName)
    {
      Maybe<SheetData> optionalSheetData = GetSheetData(sheetName);
      if (optionalSheetData.HasNoValue)
      {
        throw new ArgumentException("No sheet with name: " + sheetName);
      }
      return optionalSheetData.Value.ToSurely();
    }

    private Maybe<SheetData> GetSheetData(string sheetName)
    {
      // The == comparison is ordinal and case-sensitive.
      var sheet = WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => s.Name == sheetName);
      if (sheet == null) 
        return (SheetData) null;

      var workSheetPart = (WorksheetPart) WorkbookPart.GetPartById(sheet.Id);
      var sheetData = workSheetPart.Worksheet.GetFirstChild<SheetData>();

      return sheetData;
    }

    /// <summary>
    /// Closing writes the package to stream, or to the file for the path constructor, and no edit
    /// is possible afterwards, so call this once, after all writes and before GetAsByteArray.
    /// </summary>
    public void Save()
    {
      WorkbookPart.Workbook.Save();
      Document.Close();
    }

    public byte[] GetAsByteArray() => stream.ToArray();

    public void SaveToFile(string filePath)
    {
      using (var fileStream = new FileStream(filePath, FileMode.Create))
      {
        var fileBytes = GetAsByteArray();
        fileStream.Write(fileBytes, 0, fileBytes.Length);
      }
    }

    public void Dispose()
    {
      // The document goes first: disposing an unsaved document writes to the stream.
      Document.Dispose();
      stream.Dispose();
    }
  }
}
