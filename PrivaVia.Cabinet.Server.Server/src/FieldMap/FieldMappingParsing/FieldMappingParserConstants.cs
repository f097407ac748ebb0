/*
 * Holds the field mapping schema namespace as a const; other assemblies compile its value in, so a
 * change needs them rebuilt.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing
{
    public static class FieldMappingParserConstants
    {
        #region INSTANCE MEMBERS
        public const string MappingSchemaNamespace = @"http://privavia.com/fieldmapping/mapping/schema/2015/02/19";
        #endregion
    }
}
