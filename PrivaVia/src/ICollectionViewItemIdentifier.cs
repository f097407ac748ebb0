/*
 * Lets collection view items give an int identifier and compare themselves with another
 * identifier.
 */
namespace PrivaVia
{
    public interface ICollectionViewItemIdentifier
    {
        int GetIdentifier();
        bool AreEqual(ICollectionViewItemIdentifier obj);
    }
}
