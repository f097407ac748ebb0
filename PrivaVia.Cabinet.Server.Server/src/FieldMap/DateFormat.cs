/*
 * Pairs the pattern a stored date is parsed with and the pattern it is written out in.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap
{
    public class DateFormat
    {
        public DateFormat(string inFormat, string outFormat)
        {
            this.InFormat = inFormat;
            this.OutFormat = outFormat;
        }

        public string InFormat { get; set; }

        public string OutFormat { get; set; }
    }
}
