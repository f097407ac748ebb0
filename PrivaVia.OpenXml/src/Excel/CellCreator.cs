/*
 * Turns one .NET value into an OpenXML spreadsheet Cell, picking the cell's data type and text
 * from the value's runtime TypeCode. SetDateTimeStyleIndex should be called before Create if
 * DateTime values are to show as dates, because Create copies the stored index onto every DateTime
 * cell and that index is zero until it is set.
 */
using System;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.StringUtility;
using DocumentFormat.OpenXml.Spreadsheet;

namespace PrivaVia.OpenXml.Excel
{
    public class CellCreator
    {
        private uint DateTimeStyleIndex { get; set; }

        public void SetDateTimeStyleIndex(uint index)
        {
            DateTimeStyleIndex = index;
        }
        
        public Cell Create(object value)
        {
            // A null value gives a string cell holding empty text, not a cell with no value.
            if (value == null)
            {
                return new Cell
                {
                    CellValue = new CellValue(string.Empty),
                    DataType = CellValues.String
                };
            }
            else
            {
                var cell = new Cell();

                switch (Type.GetTypeCode(value.GetType()))
                {                    
                    case TypeCode.Boolean:
                        var boolValue = (bool)value;
                        cell.DataType = CellValues.Boolean;
                        // Booleans are written as "1" for true and "0" for false.
                        cell.CellValue = new CellValue(boolValue ? "1" : "0");
                        break;
                    case TypeCode.DateTime:
                        var dateTimeValue = (DateTime)value;
                        cell.DataType = CellValues.Number;
                        // Dates are stored as OLE Automation serial numbers, so 2000-01-01 becomes
                        // 36526; the style index is what makes the cell display that number as a
                        // date.
                        cell.CellValue = new CellValue(dateTimeValue.ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture));
                        cell.StyleIndex = DateTimeStyleIndex;
                        break;
                    case TypeCode.Decimal:
                        cell.DataType = CellValues.Number;
                        // Invariant culture keeps '.' as the decimal separator, so 1234.5 is
                        // written as "1234.5" whatever the machine's culture is.
                        cell.CellValue = new CellValue(Convert.ToDecimal(value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.Double:
                        cell.DataType = CellValues.Number;
                        cell.CellValue = new CellValue(Convert.ToDouble(value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    // Only Int32 is treated as a number here; long, short, float and other numeric
                    // types fall through to the string case.
                    case TypeCode.Int32:
                        cell.DataType = CellValues.Number;
                        cell.CellValue = new CellValue(Convert.ToInt32(value));
                        break;
                    default:
                        cell.DataType = CellValues.String;
                        // Anything else is stored as its ToString() text, after
                        // the invalid control characters are removed.
                        cell.CellValue = new CellValue(TextValidator.RemoveIllegalCharacters(value.ToString()));
                        break;
                }

                return cell;
            }
            
        }
    }
}
