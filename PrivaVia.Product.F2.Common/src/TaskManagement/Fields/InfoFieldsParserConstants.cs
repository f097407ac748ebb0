/*
 * Holds one shared constant, the XML namespace string for info-field schema documents.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields;

public static class InfoFieldsParserConstants
{
    public const string SchemaNamespace = "http://vendor.example/infofields/schema/2012/04/01";
}
