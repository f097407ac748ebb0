/*
 * Checks that CAIPromptMerger replaces each @(Name) token with the matching parameter property,
 * and that Validate in a dossier context fails on a token it does not know.
 */
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Product.F2.Common.CAI.Parameters;
using Xunit;

namespace PrivaVia.Tests.Common
{
    [Collection("AppSettingsProvider")]
    public class CAIPromptMergerTests
    {
        [Fact]
        public void A_prompt_is_merged_with_its_tokens_and_one_with_an_unknown_token_is_refused()
        {
#pragma warning disable CS0618
            var parameters = new DossierPromptParameters { Subject = "Budget", Sender = "Anna" };
#pragma warning restore CS0618
            var merger = new CAIPromptMerger("Reply to @(Sender) about @(Subject).");

            Assert.Equal("Reply to Anna about Budget.", merger.Merge(parameters));
            Assert.True(merger.Validate(AIContextType.Dossier, out _));

            Assert.False(new CAIPromptMerger("Use @(Subject) and @(Salary)").Validate(AIContextType.Dossier, out var error));
            Assert.Contains("Salary", error);
            // Everything after the first line break must leave out the known token, so only
            // unknown tokens are listed there.
            Assert.DoesNotContain("Subject", error.Substring(error.IndexOf('\n') + 1));
        }
    }
}
