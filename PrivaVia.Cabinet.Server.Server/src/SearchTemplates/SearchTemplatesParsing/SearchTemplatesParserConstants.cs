/*
 * Search template entity kinds, Case and Party, plus the search template schema namespace as a
 * const that callers compile in.
 */
namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
    public enum SearchTemplateEntityEnum
    {
        Case,
        Party
    }

    public static class SearchTemplatesParserConstants
    {
        public const string SearchTemplatesSchemaNamespace = @"http://privavia.com/f2/searchtemplate/search/schema/2017/05/09";
    }
}
