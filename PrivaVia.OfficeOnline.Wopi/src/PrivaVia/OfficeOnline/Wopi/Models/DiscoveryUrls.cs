namespace PrivaVia.OfficeOnline.Wopi.Models
{
    /// <summary>
    /// All the parameters in this class are the xml nodes from Wopi Discovery Document
    /// </summary>
    public class DiscoveryUrls
    {
        /// <summary>
        /// Attribute: favIconUrl
        /// </summary>
        public string FaviconUrl { get; set; }

        /// <summary>
        /// Node: app.action name = "view"
        /// </summary>
        public string ViewUrl { get; set; }

        /// <summary>
        /// Node: app.action name = "embedview"
        /// </summary>
        public string EmbedViewUrl { get; set; }

        /// <summary>
        /// Node: app.action name = "edit"
        /// </summary>
        public string EditUrl { get; set; }
    }
}
