/*
 * Describes one link suggestion by its title, id and link type, all set through the constructor.
 * The party subclass passes F2LinkTypes.Party to the base constructor, so its type is always
 * Party, and it adds the party category. Neither class has a parameterless constructor.
 */
namespace PrivaVia.Product.F2.Common.Links
{
    /// <summary>
    /// One object that a link can point at.
    /// </summary>
    public class GetLinkSuggestionDTO
    {
        public string Title { get; set; }
        public long Id { get; set; }
        public F2LinkTypes Type { get; set; }

        public GetLinkSuggestionDTO(string title, long id, F2LinkTypes type)
        {
            Title = title;
            Id = id;
            Type = type;
        }
    }

    public class GetPartyLinkSuggestionDTO : GetLinkSuggestionDTO
    {
        public PartyCategory PartyCategory { get; set; }

        public GetPartyLinkSuggestionDTO(string title, long id, PartyCategory partyCategory)
            : base(title, id, F2LinkTypes.Party)
        {
            PartyCategory = partyCategory;
        }
    }
}
