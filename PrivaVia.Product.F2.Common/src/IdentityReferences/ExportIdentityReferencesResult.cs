/*
 * Holds the exported identity references as raw bytes.
 */
namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class ExportIdentityReferencesResult
{
    public byte[] Content { get; set; }
}
