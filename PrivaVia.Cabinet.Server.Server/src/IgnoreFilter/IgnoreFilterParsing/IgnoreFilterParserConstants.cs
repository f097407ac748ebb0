/*
 * Holds the ignore filter schema namespace as a const; other assemblies compile its value in, so a
 * change needs them rebuilt.
 */
namespace PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing
{
    public static class IgnoreFilterParserConstants
    {
        #region INSTANCE MEMBERS
        public const string FilterSchemaNamespace = @"http://privavia.com/ignorefilter/filter/schema/2015/03/31";
        #endregion
    }
}
