/*
 * Returns the URL, access token and token time-to-live for opening an Office file; the empty
 * constructor leaves them unset.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetOfficeFileResult
    {
        public string Url { get; set; }
        public string AccessToken { get; set; }
        public long AccessTokenTtl { get; set; }
        public GetOfficeFileResult()
        {
        }
        public GetOfficeFileResult(string url, string accessToken, long accessTokenTtl)
        {
            Url = url;
            AccessToken = accessToken;
            AccessTokenTtl = accessTokenTtl;
        }
    }
}
