/*
 * Renders date attributes for StringTemplate. Null gives null, an empty format gives the object's
 * ToString, "P" uses ToPDFDate, and any other format is applied to the value after
 * Convert.ToDateTime.
 */
using Antlr4.StringTemplate;
using PrivaVia.Utility;
using System;
using System.Globalization;


namespace PrivaVia.Cabinet.Server.Server
{
  public class StringTemplateDateRenderer : IAttributeRenderer
  {
    #region IAttributeRenderer Members

    public string ToString(object o, string formatString, CultureInfo culture)
    {
      if (o == null) return null;
      if (string.IsNullOrEmpty(formatString)) return o.ToString();
      var dateTimeValue = Convert.ToDateTime(o);
      if (formatString == "P") return DateTimeHumanizer.ToPDFDate(dateTimeValue);

      return string.Format("{0:" + formatString + "}", dateTimeValue);
    }

    #endregion
  }
}
