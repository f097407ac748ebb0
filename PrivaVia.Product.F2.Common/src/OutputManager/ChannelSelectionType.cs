/*
 * Choice of send channel, digital, postal or automatic, each with a display label from
 * Description.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public enum ChannelSelectionType {
        [Description("Digital mail")]
        DigitalMail,
        [Description("Postal mail")]
        PostalMail,
        [Description("Automatically")]
        Automatic
    }
}
