/*
 * Default number formats: integers with no decimals, decimals with two fixed grouped decimals,
 * doubles with up to 300 optional decimals.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public static class UIDataFormats
    {
        public static NumberFormat IntFormat { get; set; } = NumberFormat.FromFormatString("D");
        public static NumberFormat DecimalFormat { get; set; } = NumberFormat.FromFormatString("N");

        public static NumberFormat DoubleFormat { get; set; } = NumberFormat.FromFormatString("G");
    }
}
