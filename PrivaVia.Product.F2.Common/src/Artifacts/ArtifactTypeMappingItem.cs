/*
 * An empty class with no members, so its instances carry no data.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class ArtifactTypeMappingItem
    {
    }
}
