/*
 * Models the OpenID Connect user-info response, with property names matching the standard claim
 * names; the address claim is a nested object of its own.
 */
namespace PrivaVia.OpenID
{
    public class UserInfoResponse
    {
        string sub { get; set; }
        string name { get; set; }
        string given_name { get; set; }
        string family_name { get; set; }
        string middle_name { get; set; }
        string nickname { get; set; }
        string preferred_username { get; set; }
        string profile { get; set; }
        string picture { get; set; }
        string website { get; set; }
        string email { get; set; }
        /// <summary>
        /// Verification flags are booleans rather than strings.
        /// </summary>
        bool email_verified { get; set; }
        string gender { get; set; }
        string birthdate { get; set; }
        string zoneinfo { get; set; }
        string locale { get; set; }
        string phone_number { get; set; }
        bool phone_number_verified { get; set; }
        UserInfoAddress address { get; set; }
        /// <summary>
        /// updated_at is numeric, following the standard's seconds-since-epoch time.
        /// </summary>
        long updated_at { get; set; }
    }

    public class UserInfoAddress
    {
        string formatted { get; set; }
        string street_address { get; set; }
        string locality { get; set; }
        string region { get; set; }
        string postal_code { get; set; }
        string country { get; set; }
    }

}
