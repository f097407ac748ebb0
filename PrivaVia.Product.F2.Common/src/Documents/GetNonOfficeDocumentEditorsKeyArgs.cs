/*
 * Request type with no fields, for non-Office document editor infos.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetNonOfficeDocumentEditorsKeyArgs
    {
    }
}
