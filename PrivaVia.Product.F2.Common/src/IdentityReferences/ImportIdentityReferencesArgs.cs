/*
 * Import request: the file content, the path of an XSD schema, and a flag to import everything.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class ImportIdentityReferencesArgs
{
    public byte[] Content { get; set; }
    public string XsdPath { get; set; }
    public bool ImportEverything { get; set; }
}
