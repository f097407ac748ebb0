
/*
 * Holds a pair of CPR strings and identifies it to a collection view by the pair's hash and by
 * exact comparison of both values.
 */
namespace PrivaVia.Product.F2.Common.PartyProperties;

public class CprFieldTuple : ICollectionViewItemIdentifier
{
    public string Value1 { get; set; }
    public string Value2 { get; set; }
    public CprFieldTuple() { }

    public CprFieldTuple(string value1, string value2)
    {
        Value1 = value1;
        Value2 = value2;
    }
    
    /// <summary>
    /// Equal pairs always give equal identifiers, but different pairs may collide, so AreEqual
    /// settles it.
    /// </summary>
    public int GetIdentifier() => (Value1, Value2).GetHashCode();

    public bool AreEqual(ICollectionViewItemIdentifier obj) =>
        obj is CprFieldTuple tuple && Value1 == tuple.Value1 && Value2 == tuple.Value2;
}
