/*
 * Holds the configurable base URL of the M4 web API and the gateway's shared response check. The
 * check turns any status from 200 to 205 into an optional success callback and every other status
 * into an M4MailGatewayException carrying the numeric code.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using log4net;
using Ramone;
using Ramone.Utility;

namespace PrivaVia.F2.M4Mail.Gateway
{
    public static class M4MailAppSettings
    {
        /// <summary>
        /// The default is null, so HostUrl stays null until someone sets a value.
        /// </summary>
        public static DBAppSetting<string> M4ApiUrl = new DBAppSetting<string>("M4Mail.M4ApiUrl", null, "Base URL to M4's web API, e.g. 'https://m4.mailservice.example'.", privileges: DBAppSettingPrivileges.PrivaViaSuperSetter, groups: DBAppSettingGroupEnum.M4);
    }

    public partial class M4MailGateway : IM4MailGateway
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(M4MailGateway));

        /// <summary>
        /// Read from the setting on every access rather than cached.
        /// </summary>
        private string HostUrl => M4MailAppSettings.M4ApiUrl;

        /// <summary>
        /// For example, 206 PartialContent or 404 both throw. A 404 gives HttpCode 404 plus the
        /// response's status description.
        /// </summary>
        private void HandleHttpResponse(Response response, Action onSuccess = null)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                case HttpStatusCode.NonAuthoritativeInformation:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.ResetContent:
                    onSuccess?.Invoke();
                    break;
                default:
                    throw new M4MailGatewayException((int)response.StatusCode, "M4Mail request failed: " + response.WebResponse.StatusDescription);
            }
        }
    }

    public class Recipient
    {
        public bool SignedUp { get; set; }
    }

    public class M4MailGatewayException : Exception
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int HttpCode { get; private set; }

        public M4MailGatewayException(int httpCode, string msg)
            : base(msg)
        {
            HttpCode = httpCode;
        }
    }
}
