/*
 * Checks one round trip of an extension record. Serialize returns content whose Format is Json and
 * whose Xml holds the field names. Deserialize, given that content's Data inside an
 * ExtensionDataRecord, returns each field with the type it was written with, and it keeps a key
 * whose value is null.
 */
using System;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Product.F2.Common.Extensions;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // Extension data records are written as XML and JSON, and read back from the JSON with each
    // field's type as it was written.
    public class ExtensionSerializerTests
    {
        [Fact]
        public void A_record_is_read_back_from_its_json_with_the_field_types_it_was_written_with()
        {
            var record = new ExtensionRecord();
            record["Applicant"] = "Ann";
            record["Lots"] = 3;
            record["Fee"] = 12.50m;
            record["Paid"] = true;
            record["Received"] = new DateTime(2024, 3, 5, 14, 30, 0);
            record["Note"] = null;

            var content = ExtensionSerializer.Serialize(record);
            Assert.Equal(ExtensionRecordContentFormat.Json, content.Format);
            Assert.Contains("Applicant", content.Xml);

            var read = ExtensionSerializer.Deserialize(new ExtensionDataRecord(1, 2, "Permits", content.Data));
            Assert.Equal("Ann", read["Applicant"]);
            // IsType requires exactly int here, so a value that is merely a number equal to 3
            // would fail.
            Assert.IsType<int>(read["Lots"]);
            Assert.Equal(3, read["Lots"]);
            Assert.Equal(12.50m, read["Fee"]);
            Assert.Equal(true, read["Paid"]);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), read["Received"]);
            Assert.True(read.ContainsKey("Note"));
            Assert.Null(read["Note"]);

            // A record built without Data must be refused with ArgumentException or a type derived
            // from it, since ThrowsAny also accepts subclasses.
            Assert.ThrowsAny<ArgumentException>(() => ExtensionSerializer.Deserialize(new ExtensionDataRecord { Name = "Permits" }));
        }
    }
}
