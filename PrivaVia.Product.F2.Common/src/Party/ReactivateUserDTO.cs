/*
 * Carries one updated user party back to the caller.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class ReactivateUserDTO
    {
        public EsdhParty UpdatedUser { get; set; }
    }
}
