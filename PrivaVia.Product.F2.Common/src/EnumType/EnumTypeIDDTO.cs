/*
 * Pairs an enum type's string id with its title; the two-argument constructor takes the id before
 * the title.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeIDDTO
    {
        public string Title { get; set; }
        public string Id { get; set; }

        public EnumTypeIDDTO()
        {

        }
        public EnumTypeIDDTO(string id, string title)
        {
            this.Title = title;
            this.Id = id;
        }
    }
}
