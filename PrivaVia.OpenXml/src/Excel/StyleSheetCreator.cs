/*
 * Builds or wraps a Stylesheet and ensures it holds a cell format for the built-in date-time
 * number format, returning that format's index for cells to reference.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

namespace PrivaVia.OpenXml.Excel
{
  internal sealed class StyleSheetCreator
  {
    private Stylesheet StyleSheet { get; set; }

    public StyleSheetCreator()
    {
      StyleSheet = CreateSimpleStyleSheet();
    }

    public StyleSheetCreator(Stylesheet sheet)
    {
      StyleSheet = sheet;
    }

    public Stylesheet GetStylesheet() => this.StyleSheet;

    /// <summary>
    /// Returns the index of the first cell format already using format 22: formats [default, 22]
    /// give 1. Otherwise it appends one with font, fill and border 0, resets Count to the child
    /// count and returns the last index, so the minimal stylesheet also gives 1. The stylesheet
    /// must have a CellFormats element.
    /// </summary>
    public uint AddDateTimeFormat()
    {
      uint excelDateTimeNumberFormatId = 22;

      var cellFormats = StyleSheet.CellFormats.OfType<CellFormat>().ToList();
      var cellFormat = cellFormats.FirstOrDefault(cf => cf.NumberFormatId != null && cf.NumberFormatId.Value == excelDateTimeNumberFormatId);
      var cellFormatExists = cellFormat != null;
      if (cellFormatExists) return (uint)cellFormats.IndexOf(cellFormat);

      StyleSheet.CellFormats.Append(
        new CellFormat
        {
          NumberFormatId = excelDateTimeNumberFormatId,
          FontId = 0,
          FillId = 0,
          BorderId = 0,
          ApplyNumberFormat = true
        }
      );

      StyleSheet.CellFormats.Count = UInt32Value.FromUInt32((uint)StyleSheet.CellFormats.ChildElements.Count);
      return (uint)StyleSheet.CellFormats.Count - 1;
    }

    #region Private
    /// <summary>
    /// Elements are appended in the schema's order; index 0 of fonts, fills and borders must exist
    /// because both the default and the date-time format point to it.
    /// </summary>
    private static Stylesheet CreateSimpleStyleSheet()
    {
      var stylesheet = new Stylesheet();

      var fonts = new Fonts { Count = UInt32Value.FromUInt32(1) };
      fonts.Append(new Font());
      stylesheet.Append(fonts);

      var fills = new Fills { Count = UInt32Value.FromUInt32(2) };
      fills.Append(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } });
      fills.Append(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.Gray125 } });
      stylesheet.Append(fills);

      var borders = new Borders { Count = UInt32Value.FromUInt32(1) };
      borders.Append(new Border());
      stylesheet.Append(borders);

      var cellFormats = new CellFormats { Count = UInt32Value.FromUInt32(1) };
      var default1 = new CellFormat { FontId = 0, FillId = 0, BorderId = 0 };
      cellFormats.Append(default1);
      stylesheet.Append(cellFormats);

      return stylesheet;
    }
    #endregion  
  }
}
