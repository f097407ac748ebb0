using System;
using System.Text.RegularExpressions;
using PrivaVia.JWT;
using PrivaVia.OfficeOnline.Wopi.Models;
using PrivaVia.Security;

namespace PrivaVia.OfficeOnline.Wopi
{
    /// <summary>
    /// Builds what the client needs to open a document in the WOPI client (Office Online): the
    /// action URL from the discovery document, pointed at this host's file endpoint, and the
    /// access token that tells the host who opens which document.
    /// </summary>
    public static class WopiViewer
    {
        // Optional discovery parameters such as <ui=UI_LLCC&>; they are left out.
        private static readonly Regex DiscoveryPlaceholder = new Regex("<[^>]*>");

        public static WopiModel GetWopiModel(DiscoveryUrls discoveryUrls, long documentNodeId, string login, string tokenKey,
            WopiAction action, int tokenLifetimeMinutes, string wopiHostBaseUrl)
        {
            if (discoveryUrls == null)
                throw new ArgumentException("The WOPI client offers no action for this file type", nameof(discoveryUrls));
            var urlTemplate = action == WopiAction.Edit ? discoveryUrls.EditUrl
                : action == WopiAction.View ? discoveryUrls.ViewUrl
                : discoveryUrls.EmbedViewUrl;
            if (string.IsNullOrWhiteSpace(urlTemplate))
                throw new ArgumentException($"The WOPI client offers no {action} action for this file type", nameof(discoveryUrls));

            var actionUrl = DiscoveryPlaceholder.Replace(urlTemplate, "").TrimEnd('&');
            var wopiSrc = $"{wopiHostBaseUrl}/wopi/files/{documentNodeId}";
            actionUrl += (actionUrl.Contains("?") ? (actionUrl.EndsWith("?") ? "" : "&") : "?") + "WOPISrc=" + Uri.EscapeDataString(wopiSrc);

            var lifetime = TimeSpan.FromMinutes(tokenLifetimeMinutes);
            var model = new WopiModel { DocumentNodeId = documentNodeId, ActionUrl = actionUrl, AccessToken = string.Empty };
            if (action != WopiAction.Preview)
            {
                var payload = (WopiJwtPayload)JwtUtility.GenerateBasicPayload(wopiHostBaseUrl, login, wopiSrc, lifetime,
                    new WopiJwtPayload { DocNodeId = documentNodeId });
                using (var key = CryptoKeyLoader.LoadKey(tokenKey))
                    model.AccessToken = JwtUtility.GenerateToken(payload, key);
                model.AccessTokenTtl = (long)lifetime.TotalMilliseconds;
            }
            return model;
        }
    }
}
