/*
 * Pairs a key with a display title; the title is also what ToString returns.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
    public class CabinetAlternativeDTO
    {
        public string Key { get; set; }

        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
