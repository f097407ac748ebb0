/*
 * Builds a list's display title as its name followed by a localized private or ordinary label in
 * parentheses. With untranslated text, "Board" and isPrivate true give "Board (Private
 * distribution list)".
 */
using PrivaVia.Product.F2.Common.DistributionList;
using PrivaVia.Product.F2.Common.DistributionList.Args;
using PrivaVia.Product.F2.Common.DistributionList.Helpers;
using PrivaVia.Utility;
namespace PrivaVia.Product.F2.Common.DistributionList;
public static class DistributionListHelper
{
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public static string DistributionListDisplayTitle(string name, bool isPrivate)
    {
        var isPrivateSuffix = isPrivate ? _("Private distribution list") : _("Distributionlist");
        return $"{name} ({isPrivateSuffix})";
    }
}
