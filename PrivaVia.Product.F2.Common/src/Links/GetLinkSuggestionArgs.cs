namespace PrivaVia.Product.F2.Common.Links
{
    /// <summary>
    /// The text typed so far, and the kinds of object to suggest links to.
    /// </summary>
    public class GetLinkSuggestionArgs
    {
        public string Prompt { get; set; }
        public F2LinkTypes Types { get; set; } = F2LinkTypes.All;
    }
}
