/*
 * Checks how free-text search input is rewritten into full-text search strings and LIKE patterns
 * by SearchExpression, ExtendedSearchExpression and SearchExprUtil.
 */
using System;
using System.Collections.Specialized;
using PrivaVia.Database;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Database
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other. That matters here
    /// because AppSettingsProvider.Initialize sets shared state.
    /// </summary>
    [Collection("AppSettingsProvider")]
    public class SearchExpressionTests
    {
        [Fact]
        public void SearchExpression_joins_terms_with_AND_and_drops_keywords_single_letters_and_all_noise_phrases()
        {
            // 'and' is dropped as a keyword, the quoted 'or' as noise, and 'a' as a single letter.
            // cat gains a trailing star in the search string but not in the list.
            var expr = new SearchExpression("cat and \"big dog\" x* \"or\" a", true);

            Assert.Equal("\"cat*\" AND \"big dog\" AND \"x*\"", expr.SearchString);
            Assert.Equal(new[] { "cat", "\"big dog\"", "x*" }, expr.SearchStringsList);
            // Trace: % becomes [%] so it matches literally, * becomes the % wildcard, and ?
            // becomes _.
            Assert.Equal("50[%]%a_", SearchExpression.FixSentenceForLikeOperator("50%*a?"));
        }

        [Fact]
        public void FormatSearchString_joins_two_plain_words_with_and()
        {
            Assert.Equal("cat and dog ", SearchExpression.FormatSearchString("cat dog"));
        }

        [Fact]
        public void ExtendedSearchExpression_keeps_operators_drops_separators_and_refuses_input_of_only_separators()
        {
            // ExtendedSearchExpression reads from the settings provider, so the provider is
            // initialized with an empty collection first.
            AppSettingsProvider.Initialize(new NameValueCollection());
            // Separators are removed even inside the quoted phrase, while the and operator is
            // kept.
            Assert.Equal("cat and \"big dog\"", new ExtendedSearchExpression("cat and , \"big ; dog\"").SearchString);
            Assert.Throws<FormatException>(() => new ExtendedSearchExpression(", ; -"));
        }

        [Fact]
        public void SearchExprUtil_parses_operators_brackets_and_phrases_and_escapes_like_patterns()
        {
            Assert.Equal("\"cat\" OR ( \"dog\" AND NOT \"big bird\" )", SearchExprUtil.parseSearchExpr("cat OR (dog AND NOT \"big bird\")"));
            // Brackets inside a word do not group, so f(x) stays one quoted term.
            Assert.Equal("\"f(x)\"", SearchExprUtil.parseSearchExpr("f(x)"));
            Assert.ThrowsAny<Exception>(() => SearchExprUtil.parseSearchExpr("cat AND OR dog"));
            // A backslash is put in front of each %, _, [, ] and backslash.
            Assert.Equal(@"50\%\_\[x\]\\", SearchExprUtil.escapeLikeSearchString(@"50%_[x]\"));
        }
    }
}
