/*
 * Shared template keys and a search matcher for document templates.
 */
using PrivaVia.StringUtility;

namespace PrivaVia.Product.F2.Common.Templates;

public class TemplatesUtility
{
    public const string TemplatesKey = "Templates";
    public const string CommonTemplatesKey = "CommonTemplates";
    public static string PhraseAdminLockEditorKey => "PhraseAdministration";
    public const string PrivateFoldersKey = "Personlige mapper";

    /// <summary>
    /// Matches when toCheck occurs, ignoring case, in the title, the external id or the file
    /// extension. The fields are checked in that order, stopping at the first hit.
    /// </summary>
    public static bool DocumentTemplateSearchMatch(string title, string externalId, string fileExtension, string toCheck)
    {
        return StringUtility.Utility.ContainsIgnoreCase(title, toCheck) || StringUtility.Utility.ContainsIgnoreCase(externalId, toCheck) || StringUtility.Utility.ContainsIgnoreCase(fileExtension, toCheck);
    }
}
