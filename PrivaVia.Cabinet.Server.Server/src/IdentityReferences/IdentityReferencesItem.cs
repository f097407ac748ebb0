/*
 * Small data carriers that tag an item with its IdentityReferenceItemType. The subclasses add
 * party numbers, take the type as a constructor argument, or preset it to ProgressCode along with
 * a name.
 */
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences;

public class IdentityReferencesItem
{
    public IdentityReferenceItemType Type { get; set; }
}

public class IdentityReferencesPartyItem : IdentityReferencesItem
{
    public int PartyNumber { get; set; }
    public int? ParentPartyNumber { get; set; }
}

public class IdentityReferencesPartySynonymItem : IdentityReferencesItem
{
    public IdentityReferencesPartySynonymItem(IdentityReferenceItemType type)
    {
        this.Type = type;
    }
}

public class IdentityReferencesProgressCodeItem : IdentityReferencesItem
{
    public IdentityReferencesProgressCodeItem()
    {
        // The type is preset here, but the public setter can still change it later.
        Type = IdentityReferenceItemType.ProgressCode;
    }

    public string Name { get; set; }
}
