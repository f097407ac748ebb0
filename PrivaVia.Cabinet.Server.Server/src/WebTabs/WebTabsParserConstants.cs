/*
 * Holds the XML namespace string for the web tabs schema.
 */
namespace PrivaVia.Cabinet.Server.Server.WebTabs
{
    public class WebTabsParserConstants
    {
        public const string SearchSchemaNamespace = "http://privavia.com/webtabs/tabs/schema/2023/09/11";
    }
}
