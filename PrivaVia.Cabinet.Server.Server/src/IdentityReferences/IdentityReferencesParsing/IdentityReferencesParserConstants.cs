/*
 * Holds the XML namespace string for the identity references mapping schema.
 */
namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesParserConstants
    {
        public const string MappingSchemaNamespace = "http://privavia.com/F2Service/IdentityReferences/schema/2018/03/06";
    }
}
