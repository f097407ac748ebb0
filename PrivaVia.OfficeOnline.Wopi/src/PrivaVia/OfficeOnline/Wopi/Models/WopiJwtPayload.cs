using PrivaVia.JWT;

namespace PrivaVia.OfficeOnline.Wopi.Models
{
    /// <summary>
    /// Claims carried in the editor's access token; iat and exp are Unix seconds, e.g. issued at
    /// 1000 with a one-hour life gives exp 4600.
    /// </summary>
    public class WopiJwtPayload : IBasicJwtPayload
    {
        /// <summary>
        /// The issuer of the token. Which should be the current server.
        /// </summary>
        public string iss { get; set; }
        /// <summary>
        /// The the subject of the token. Which is the user for the current session.
        /// </summary>
        public string sub { get; set; }

        /// <summary>
        /// The app is the recipient of the token.
        /// </summary>
        public string aud { get; set; }

        /// <summary>
        /// Unix timestamp to the issued time of the token. Unix time is the number of seconds since “1970-01-01 00:00:00”.
        /// </summary>
        public long iat { get; set; }
        /// <summary>
        /// Unix timestamp to the expiration time of the token.
        /// </summary>
        public long exp { get; set; }

        /// <summary>
        /// The node id of the document that is to be edited.
        /// </summary>
        public long DocNodeId { get; set; }
    }
}
