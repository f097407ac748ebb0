
/*
 * Adds an optional, nullable parent organization id to the arguments used for saving party
 * properties.
 */
namespace PrivaVia.Product.F2.Common.PartyProperties.Args
{
    public class CreatePartyArgs : SavePartyPropertiesArgs
    {
        public int? ParentOrgId { get; set; }
    }
}
