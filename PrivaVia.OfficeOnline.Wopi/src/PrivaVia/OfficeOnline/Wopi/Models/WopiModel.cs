namespace PrivaVia.OfficeOnline.Wopi.Models
{
    /// <summary>
    /// What the WopiController request gets
    /// </summary>
    public class WopiModel
    {
        /// <summary>
        /// node id of the document to be edited
        /// </summary>
        public long DocumentNodeId { get; set; }

        /// <summary>
        /// The actionURL to use. It should have all the parameters inserted (so no '&lt;ui=UI_LLCC&&gt;' and such)
        /// </summary>
        public string ActionUrl { get; set; }

        /// <summary>
        /// This is what this whole thing is about. It is the jwt token that is used to tell the WopiEndpointController
        /// who is accessing the file. Mind you, it's an empty string when the action is for preview.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// In millisecond, the length of the ttl.
        /// </summary>
        public long AccessTokenTtl { get; set; }
    }

    /// <summary>
    /// Action for Wopi Client. Anything other than Preview needs an access token
    /// </summary>
    public enum WopiAction
    {
        /// <summary>
        /// Edit and View need an access token; Preview runs without one, so its AccessToken is an
        /// empty string.
        /// </summary>
        Edit,
        View,
        Preview
    }
}
