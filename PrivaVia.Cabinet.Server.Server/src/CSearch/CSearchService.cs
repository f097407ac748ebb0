/*
 * Produces short-lived credentials for calls to CSearch, each keyed with the
 * CSearchAuthorizationSecret database setting. The two public token methods differ only in the
 * issuer they pass. Each builds a JWT that carries the session id and expires after 30 seconds.
 * The macaroon method instead binds a document id and a 60-second deadline as first-party caveats.
 */
using PrivaVia.Cabinet.Server.Server.CSearch;
using PrivaVia.JWT;
using PrivaVia.Security;
using Macaroons;
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.F2.Configuration;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CSearch;

public static class CSearchService
{

    public static string GetAuthorizationTokenForF2Service(Guid sessionGuid) => GetAuthorizationToken(sessionGuid, "http://tokens.example/f2/f2-service/");

    public static string GetAuthorizationTokenForF2D2(Guid sessionGuid) => GetAuthorizationToken(sessionGuid, "http://tokens.example/f2/f2d2/");

    private static string GetAuthorizationToken(Guid sessionGuid, string issuer)
    {
        Dictionary<string, object> payload = JwtUtility.GenerateBasicPayload(
            issuer, "http://tokens.example/f2/csearch/", "http://tokens.example/f2/csearch/", TimeSpan.FromSeconds(30));
        // Ties the token to one session, with the Guid written in its default hyphenated form.
        payload["f2sessionid"] = sessionGuid.ToString();
        var key = (string)CSearchAppSettings.CSearchAuthorizationSecret;
        // The loaded key is disposed as soon as the token has been signed.
        using (var symmetricKey = CryptoKeyLoader.LoadKey(key))
        {
            return JwtUtility.GenerateToken(payload, symmetricKey);
        }
    }

    public static string GetAuthorizationMacaroon(long documentId)
    {

        var key = (string)CSearchAppSettings.CSearchAuthorizationSecret;
        const string keyStoreType = "DBAppSetting";

        var m = new Macaroon(
          $"cSearch:document:{documentId}",
          key,
          keyStoreType
          );

        m.AddFirstPartyCaveat($"documentId: {documentId}");
        // The deadline is local server time, 60 seconds after the call, written in the sortable
        // "s" pattern.
        m.AddFirstPartyCaveat($"time < {DateTime.Now.AddSeconds(60):s}");

        return m.Serialize();
    }
}
