/*
 * Exercises two discovery paths against LocalServer instances. In OpenID Connect discovery, a
 * provider read from an identity-providers config file is filled in from a discovery document and
 * its key set. In Office Online WOPI discovery, DiscoveryRepository parses proof keys and
 * per-extension actions from XML. The class joins the AppSettingsProvider collection, so xUnit
 * does not run it in parallel with other tests that replace those global settings. Parser results
 * are cached, which is why ClearCache follows every rewrite of the config file.
 */
using System.Collections.Specialized;
using System.Net;
using PrivaVia.OfficeOnline.Wopi.Repositories;
using PrivaVia.OpenID;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Web
{
    [Collection("AppSettingsProvider")]
    public class DiscoveryTests
    {
        [Fact]
        public void A_configured_identity_provider_is_completed_from_its_discovery_document_and_keys()
        {
            // One handler serves both endpoints: the JWKS path gets the key set and every other
            // path gets the discovery document. The document builds its jwks_uri from the
            // request's own authority, so it points back at this server's random port.
            using (var server = new LocalServer((r, _) => r.Url.AbsolutePath == "/jwks"
                ? ("application/json", @"{""keys"":[{""kty"":""RSA"",""kid"":""k1"",""n"":""AQAB"",""e"":""AQAB""}]}")
                : ("application/json", @"{""issuer"":""https://idp.example"",""token_endpoint"":""https://idp.example/token"",
                    ""token_endpoint_auth_methods_supported"":[""client_secret_post"",""unknown""],""jwks_uri"":""" + r.Url.GetLeftPart(UriPartial.Authority) + @"/jwks""}")))
            {
                // The parser maps its setting under the base directory.
                var name = "idp-" + Guid.NewGuid().ToString("N") + ".config";
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
                File.WriteAllText(file, $@"<IdentityProviders xmlns=""http://privavia.example/oidc/identity-providers/schema/"">
  <IdentityProvider><Id>idp</Id><DiscoveryEndpoint>{server.BaseUrl}.well-known/openid-configuration</DiscoveryEndpoint>
  <AuthorizationEndpoint>$webroot$/authorize</AuthorizationEndpoint><ClientId>c</ClientId></IdentityProvider></IdentityProviders>");
                try
                {
                    AppSettingsProvider.Initialize(new NameValueCollection { ["IdentityProvidersPath"] = "/" + name });
                    var idp = new IdentityProvidersParser().GetResult().IdentityProviders.Single();

                    new DiscoveryService().PopulateProviderData(idp);

                    // The configured definition carried only an id, a discovery endpoint, an
                    // authorization endpoint and a client id, so each asserted value below must
                    // have come from the discovery document or the key set.
                    Assert.True(idp.IsLoaded);
                    Assert.Equal("https://idp.example/token", idp.TokenServiceEndpoint);
                    Assert.Equal("https://idp.example", idp.Issuer);
                    // The discovery document lists client_secret_post ahead of an unrecognised
                    // method, and the test expects the known one to be chosen.
                    Assert.Equal(TokenEndpointAuthMethodType.CLIENT_SECRET_POST, idp.ClientAuthentication.TokenEndpointAuthenticationMethod);
                    Assert.Equal("k1", idp.KeySet.keys.Single().kid);
                    // The window from 5.9 to 6 hours expects an expiry about six hours after
                    // loading, with 0.1 hours (six minutes) of slack for the time the test itself
                    // takes.
                    Assert.InRange(idp.Expires, DateTime.Now.AddHours(5.9), DateTime.Now.AddHours(6));

                    // Rewriting the file with an unknown element and clearing the cache forces the
                    // next GetResult to parse it again. The test expects that invalid document to
                    // throw rather than return the cached providers.
                    File.WriteAllText(file, @"<IdentityProviders xmlns=""http://privavia.example/oidc/identity-providers/schema/""><Unknown/></IdentityProviders>");
                    IdentityProvidersParser.ClearCache();
                    Assert.ThrowsAny<Exception>(() => new IdentityProvidersParser().GetResult());
                }
                finally
                {
                    IdentityProvidersParser.ClearCache();
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void A_refresh_whose_key_fetch_fails_is_tried_again_on_the_next_call()
        {
            // The variable is declared first so that the handler lambda can capture it and set
            // Status on its own server.
            LocalServer server = null;
            server = new LocalServer((r, _) =>
            {
                // The handler runs before LocalServer reads Status, so the JWKS request gets a 500
                // while the discovery document is served with 200.
                server.Status = r.Url.AbsolutePath == "/jwks" ? HttpStatusCode.InternalServerError : HttpStatusCode.OK;
                return ("application/json", @"{""issuer"":""https://idp.example"",""jwks_uri"":""" + r.Url.GetLeftPart(UriPartial.Authority) + @"/jwks""}");
            });
            using (server)
            {
                // The definition is marked loaded but expired a minute ago, so the calls below
                // exercise a refresh of a stale provider.
                var idp = new IdentityProviderDefinition { DiscoveryEndpoint = server.BaseUrl + ".well-known/openid-configuration", IsLoaded = true, Expires = DateTime.Now.AddMinutes(-1) };

                Assert.ThrowsAny<Exception>(() => new DiscoveryService().PopulateProviderData(idp));
                // A second throw shows that the failed first attempt did not leave the provider
                // counted as refreshed, so the key fetch is made again.
                Assert.ThrowsAny<Exception>(() => new DiscoveryService().PopulateProviderData(idp));
            }
        }

        [Fact]
        public void Office_Online_discovery_gives_the_proof_keys_and_the_actions_per_extension()
        {
            const string discovery = @"<wopi-discovery><net-zone name=""external-https"">
  <app name=""Word"" favIconUrl=""https://oos.example/w.ico""><action name=""view"" ext=""docx"" urlsrc=""https://oos.example/view?""/>
    <action name=""edit"" ext=""docx"" urlsrc=""https://oos.example/edit?""/><action name=""embedview"" ext=""doc"" urlsrc=""https://oos.example/embed?""/></app>
</net-zone><proof-key value=""new"" modulus=""m"" exponent=""e"" oldvalue=""old"" oldmodulus=""om"" oldexponent=""oe""/></wopi-discovery>";
            using (var server = new LocalServer((r, _) => ("text/xml", discovery)))
            {
                // The repository takes a function for the discovery URL, which lets the test
                // supply the stub's random port.
                var repository = new DiscoveryRepository(() => server.BaseUrl + "hosting/discovery");

                var keys = repository.GetProofKeys();
                Assert.Equal("new", keys.Key.Value);
                Assert.Equal("oe", keys.OldKey.Exponent);
                // docx has both view and edit actions in the Word app. The lookup is expected to
                // merge them with the app's favicon into one entry, while pdf has no action and
                // gives null.
                var docx = repository.LookupExtension("docx");
                Assert.Equal("https://oos.example/edit?", docx.EditUrl);
                Assert.Equal("https://oos.example/w.ico", docx.FaviconUrl);
                Assert.Null(repository.LookupExtension("pdf"));
                // docx has view and edit actions and doc has only embedview, yet preview lists
                // only doc. So previews must come from embedview actions, not from view.
                Assert.Equal(new[] { "docx" }, repository.EditExtensions());
                Assert.Equal(new[] { "doc" }, repository.PreviewExtensions());
            }
        }

        [Fact]
        public void Proof_keys_asked_for_by_two_threads_before_the_first_load_reach_both()
        {
            const string discovery = @"<wopi-discovery><net-zone name=""external-https""/><proof-key value=""new"" modulus=""m"" exponent=""e""/></wopi-discovery>";
            // The 500 ms delay keeps the first load in flight when the second caller starts 100 ms
            // later. Both callers must get the keys rather than the second seeing an empty result.
            using (var server = new LocalServer((r, _) => { Thread.Sleep(500); return ("text/xml", discovery); }))
            {
                var repository = new DiscoveryRepository(() => server.BaseUrl + "hosting/discovery");

                var first = Task.Run(() => repository.GetProofKeys());
                Thread.Sleep(100);
                var second = Task.Run(() => repository.GetProofKeys());

                Assert.Equal("new", first.Result.Key.Value);
                Assert.Equal("new", second.Result.Key.Value);
            }
        }
    }
}
