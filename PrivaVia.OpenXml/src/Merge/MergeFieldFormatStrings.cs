/*
 * Holds the format strings for int, decimal and double merge values. The dumper passes it to
 * DollarFieldReplacer when turning values into text.
 */
namespace PrivaVia.OpenXml.Merge;

public class MergeFieldFormatStrings
{
    public string IntFormat { get; }

    public string DecimalFormat { get; }

    public string DoubleFormat { get; }

    public MergeFieldFormatStrings(string intFormat, string decimalFormat, string doubleFormat)
    {
        IntFormat = intFormat;
        DecimalFormat = decimalFormat;
        DoubleFormat = doubleFormat;
    }
}
