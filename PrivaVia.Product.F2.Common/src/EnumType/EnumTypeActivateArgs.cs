/*
 * Activation request: an item id plus the user's Confirmed flag.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeActivateArgs : IUserConfirmationArgs
    {
        public int Id { get; set; }
        public bool Confirmed { get; set; }
    }
}
