/*
 * Returns the party record as it stands after a user is deactivated.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class DeactivateUserDTO
    {
        public EsdhParty UpdatedUser { get; set; }
    }
}
