/*
 * Describes one shared link: the party it was shared with, who shared it and when, its type,
 * validity window and link text. It implements ICollectionViewItemIdentifier so collection views
 * can match and compare items.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CShare;

public class FetchLinkInfoItemDTO : ICollectionViewItemIdentifier
{
    public string Key { get; set; }
        
    public EsdhParty ShareParty { get; set; }

    public string SharedBy { get; set; }
        
    public DateTime? SharedDateTime { get; set; }

    public LinkTypeEnum LinkType { get; set; }

    public DateTime? FromDate { get; set; }

    public DateTime? ToDate { get; set; }

    public string Link { get; set; }
        
    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        if (obj is FetchLinkInfoItemDTO other)
        {
            // Only Key and ToDate are compared; an item with the same Key but a changed ToDate is
            // not equal, while changes to Link or SharedBy are ignored.
            return other.Key == Key &&
                   other.ToDate == ToDate;
        }

        return false;
    }

    public int GetIdentifier()
    {
        // Derived from Key alone, so Key must be set or this throws NullReferenceException.
        return Key.GetHashCode();
    }

    public FetchLinkInfoItemDTO()
    {
            
    }
}
