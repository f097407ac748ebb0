/*
 * Holds a token endpoint reply: the tokens on success, or the OAuth error code and description on
 * failure.
 */
namespace PrivaVia.OpenID
{
    public class AccessTokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string id_token { get; set; }

        public string error { get; set; }
        public string error_description { get; set; }

        /// <summary>
        /// Joins code and description with ': ', so 'invalid_grant' plus 'expired' gives
        /// 'invalid_grant: expired'; a missing description leaves only the code.
        /// </summary>
        public string GetInternalErrorMessage() => error + (string.IsNullOrEmpty(error_description) ? "" : ": " + error_description);
        public string GetExternalErrorMesage() => error_description;
    }
}
