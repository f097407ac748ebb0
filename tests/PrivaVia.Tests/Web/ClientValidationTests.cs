/*
 * Tests OAuth2 client rules read from a folder of XML files. It writes three .config files into a
 * fresh temp folder and builds the parser on it. It then reads clients through a separately
 * constructed ClientValidationService, which takes no folder, so the parser's settings must stay
 * in shared state. The finally block restores the default settings so later tests do not read this
 * folder.
 */
using PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation;
using Xunit;

namespace PrivaVia.Tests.Web
{
    public class ClientValidationTests
    {
        [Fact]
        public void Clients_are_read_from_the_rules_folder_and_accepted_or_refused()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cvr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            const string ns = "http://privavia.com/oauth2/clientvalidation/schema";
            File.WriteAllText(Path.Combine(dir, "app.config"), $@"<Clients xmlns=""{ns}""><Client><Id>app</Id><Secret>s3cret</Secret>
  <Users><User>Jens</User></Users><RedirectUrls><Url>https://app.example/*</Url></RedirectUrls></Client></Clients>");
            // One file holds an unknown element and the underscore-prefixed one holds an otherwise
            // valid client. The assertion below expects only the first file's client, so neither
            // of these two files may yield a definition.
            File.WriteAllText(Path.Combine(dir, "bad.config"), $@"<Clients xmlns=""{ns}""><Client><Unknown/></Client></Clients>");
            File.WriteAllText(Path.Combine(dir, "_off.config"), $@"<Clients xmlns=""{ns}""><Client><Id>off</Id></Client></Clients>");
            try
            {
                new ClientValidationParser(dir);
                var service = new ClientValidationService();

                Assert.Equal(new[] { "app" }, service.GetAllClientDefinitions().Select(c => c.Id));
                Assert.Null(service.FindClientDefinition("off", out var message));
                Assert.Equal("Unknown client identifier 'off'", message);

                var client = service.FindClientDefinition("app", out _);
                // The user name is padded and differs in case from the configured one, so the test
                // expects trimming and a case-insensitive match. The message is passed to
                // Assert.True so the refusal reason shows on failure.
                Assert.True(client.AllowedUserLogin("s3cret", false, " jens ", "pw", out message), message);
                Assert.False(client.AllowedUserLogin("s3cret", false, "other", "pw", out message));
                Assert.False(client.AllowedUserLogin("wrong", false, "jens", "pw", out _));
                var redirect = "https://app.example/callback";
                Assert.True(client.IsValidRedirectUri(ref redirect, out _));
                // The allowed pattern appears only in the query string here, so a match must be
                // anchored at the start of the URI rather than found anywhere in it.
                redirect = "https://evil.example/?https://app.example/";
                Assert.False(client.IsValidRedirectUri(ref redirect, out _));
            }
            finally
            {
                ClientValidationParser.ResetToDefaultSettings();
                Directory.Delete(dir, true);
            }
        }
    }
}
