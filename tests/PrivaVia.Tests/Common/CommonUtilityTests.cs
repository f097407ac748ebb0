/*
 * Checks four shared utilities, each on inputs built inside its own test with no database or
 * shared state: ordering case numbers with F2CaseNumberComparer, hash-set lookup of a SimpleCase
 * that has no id, a JSON round trip of an exception that is thrown back, and a public-document
 * token generated, read and verified with one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Dossiers.Utility;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.PublicDocuments;
using Xunit;

namespace PrivaVia.Tests.Common
{
    public class CommonUtilityTests
    {
        [Fact]
        public void Case_numbers_sort_by_year_then_number_with_unknown_first()
        {
            var numbers = new List<string> { "2021-2", "2020-10", "unknown", "2020-9", "" };

            numbers.Sort(new F2CaseNumberComparer());

            // The comparer puts both values it cannot parse ahead of all parsed numbers, but the
            // test does not fix their order between themselves, so the first two are sorted before
            // they are compared.
            Assert.Equal(new[] { "", "unknown" }, numbers.Take(2).OrderBy(n => n));
            // "2020-9" before "2020-10" shows that the number part is compared as a number; as
            // text, "10" would sort before "9". The year decides first, so "2021-2" comes last
            // although 2 is the smallest number.
            Assert.Equal(new[] { "2020-9", "2020-10", "2021-2" }, numbers.Skip(2));
        }

        [Fact]
        public void A_case_without_id_is_found_in_a_hash_set_by_its_case_number()
        {
            var cases = new HashSet<SimpleCase> { new SimpleCase(5, "2020-1", "Title") };

            // The probe has a null id where the stored case has 5, so it is found only because
            // SimpleCase's equality and hash code match on the case number when the id is missing.
            Assert.Contains(new SimpleCase(null, "2020-1", "Title"), cases);
        }

        [Fact]
        public void An_exception_is_serialised_to_json_and_thrown_back_as_the_same_type()
        {
            var json = ExceptionSerializer.SerializeException(new ArgumentOutOfRangeException("count", "too many"));

            // The deserialiser throws instead of returning, so Assert.Throws catches the restored
            // exception and also checks that its type is exactly ArgumentOutOfRangeException.
            var thrown = Assert.Throws<ArgumentOutOfRangeException>(() => ExceptionSerializer.TryDeserializeExceptionAndThrow(json, false));
            Assert.Equal("count", thrown.ParamName);
            // StartsWith rather than Equal, because ArgumentOutOfRangeException adds its parameter
            // name to Message after the text passed in.
            Assert.StartsWith("too many", thrown.Message);
        }

        [Fact]
        public void A_public_document_token_is_read_back()
        {
            const string key = "0123456789abcdef0123456789abcdef";
            var header = new PublicDocumentHeader(7, 3, 100, 200, "a.pdf", "upload-1");

            var token = PublicDocumentToken.GenerateToken(header, "anna", TimeSpan.FromMinutes(5), key);
            var read = PublicDocumentToken.ReadToken(token, key);
            var errors = new List<string>();
            // VerifyToken reports each problem through the callback, so an empty list means a
            // token read straight back within its five-minute lifetime passes every check.
            PublicDocumentToken.VerifyToken(read, errors.Add);

            Assert.Equal(200, read.DocumentId);
            Assert.Equal("a.pdf", read.DocumentFileName);
            Assert.Empty(errors);
        }
    }
}
