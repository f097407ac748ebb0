namespace PrivaVia.Pdf.Common
{
    /// <summary>
    /// An helper class to deal with PDF fonts.
    /// </summary>
    public static class PdfFonts
    {
        /// <summary>
        /// Convert a PdfFont into a string containing the name that
        /// should be use to actually use the font.
        /// </summary>
        public static string GetString(this PdfFont font)
        {
            // Only TimesRoman needs a name different from its enum name.
            switch (font)
            {
                case PdfFont.TimesRoman:
                    return "Times new roman";
                default:
                    return font.ToString();
            }
        }
    }
}
