/*
 * Pairs an enum type item's integer id with an applicable flag.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{

    public class ApplicableArgs
    {
        public int Id { get; set; }        
        public bool Applicable { get; set; }
    }
}
