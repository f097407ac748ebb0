/*
 * Checks two helpers that return failures as values instead of throwing. Result.WithTryCatch turns
 * a delegate's exception into a failure carrying its message. XmlSerializerSingleton reports
 * malformed or null XML as a failed result.
 */
using PrivaVia.Either;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class ResultTests
    {
        /// <summary>
        /// Public, with a public settable property and an implicit parameterless constructor, so
        /// the XML serializer can create and fill it.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
        }

        [Fact]
        public void Either_WithTryCatch_turns_a_thrown_exception_into_a_failure()
        {
            var failed = Result.WithTryCatch<int>(() => throw new InvalidOperationException("boom"));
            Assert.True(failed.IsFailure);
            Assert.Equal("boom", failed.FailureResult.Message);
            Assert.Throws<InvalidOperationException>(() => failed.SuccessResult);

            var ok = Result.WithTryCatch(() => 42);
            Assert.True(ok.IsSuccess);
            Assert.Equal(42, ok.SuccessResult);
        }

        [Fact]
        public void XmlSerializerSingleton_round_trips_and_reports_bad_xml_as_failed_result()
        {
            string xml = XmlSerializerSingleton<Item>.Serialize(new Item { Name = "x" });
            var read = XmlSerializerSingleton<Item>.Deserialize(xml);
            Assert.True(read.IsSuccess);
            Assert.Equal("x", read.Value.Name);

            // Both an unclosed element and a null string come back as failures rather than
            // exceptions.
            Assert.True(XmlSerializerSingleton<Item>.Deserialize("<Item><Name>").IsFailure);
            Assert.True(XmlSerializerSingleton<Item>.Deserialize((string)null).IsFailure);
        }
    }
}
