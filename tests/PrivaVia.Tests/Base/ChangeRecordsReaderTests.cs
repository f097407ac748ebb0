/*
 * Feeds hand-built fixed-width CPR change files to the record reader and records each callback it
 * makes on a handler. One test traces a person record followed by two event records. The other
 * checks that a bad gender, an unknown record type or a missing start record stops the parse with
 * a localized error that names the line.
 */
using System.Collections.Specialized;
using System.IO;
using PrivaVia.CPR.Private;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using Xunit;
using static PrivaVia.CPR.Private.ChangeRecordsReaderCB;

namespace PrivaVia.Tests.Base
{
    [Collection("AppSettingsProvider")] // the records' error texts go through FileLocalizer.Default
    public class ChangeRecordsReaderTests
    {
        /// <summary>
        /// The start record is type 000 followed by fixed-width fields; the handler expects task
        /// number 123 and production date 20240102 to be read from them.
        /// </summary>
        const string Start = "000" + "0000000000" + "000123" + "20240102" + "20240101";
        const string End = "999" + "9999999999" + "00000004";

        /// <summary>
        /// Builds one fixed-width 001 person record with the gender code at its fixed position, so
        /// a test can swap in a bad value.
        /// </summary>
        static string Person(string gender) => string.Concat("001", "0101801234", "19800101", gender, "01", "202001011200", new string(' ', 10), new string('0', 36),
            new string(' ', 34), "Anna Hansen".PadRight(34), new string(' ', 4 * 34), "8000", "Aarhus C".PadRight(20), "0751", "1234", "0012", "01", "  tv", "0003",
            "Anna".PadRight(50), "Hansen".PadRight(40), "Vejen".PadRight(20), new string(' ', 15), new string('0', 12));

        class Handler : IChangeRecordsHandler
        {
            public readonly List<string> Calls = new List<string>();
            public void ChangeRecord000(ChangeRecord000 r) => Calls.Add("000 " + r.TaskNumber + " " + r.ProductionDate);
            public void ChangeRecord001(ChangeRecord001 r, LocalCPR_Tasks task) => Calls.Add($"001 {task} {r.PNR} {r.AddressingName}|{r.RoadName} {r.HouseNumber}, {r.Floor}. {r.Door}, {r.PostalCode} {r.PostalDistrict}|{r.Firstname}");
            public void ChangeRecord002(ChangeRecord002 r) => Calls.Add("002");
            public void ChangeRecord003(ChangeRecord003 r) => Calls.Add("003");
            public void ChangeRecord004(ChangeRecord004 r) => Calls.Add("004");
            public void ChangeRecord005(ChangeRecord005 r) => Calls.Add("005");
            public void ChangeRecord009(ChangeRecord009 r) => Calls.Add("009 " + r.Event + " " + r.TimeStamp);
            public void ChangeRecord010(ChangeRecord010 r) => Calls.Add("010");
            public void ChangeRecord999(ChangeRecord999 r) => Calls.Add("999 " + r.Counter);
            public void ChangeRecord910(ChangeRecord910 r) => Calls.Add("910");
        }

        [Fact]
        public void A_change_file_is_read_record_by_record_and_each_person_goes_on_with_the_task_of_its_event()
        {
            var handler = new Handler();
            // The two 009 event records carry the same person number but different event codes and
            // times.
            string file = string.Join("\n", Start, Person("K"), "0090101801234202401021200A01", "0090101801234202401021300P43", End);

            new ChangeRecordsReaderCB(new StringReader(file)).Parse(handler);

            // The person record is not reported on its own. It is handed on once before each event
            // record, with the task that event maps to: A01 gives Flytning and P43 gives
            // FortrydCPR. The zero-padded house number 0012 and floor 01 come out as 12 and 1, and
            // the padded door comes out as tv.
            Assert.Equal(new[]
            {
                "000 123 20240102",
                "001 Flytning 0101801234 Anna Hansen|Vejen 12, 1. tv, 8000 Aarhus C|Anna",
                "009 A01 202401021200",
                "001 FortrydCPR 0101801234 Anna Hansen|Vejen 12, 1. tv, 8000 Aarhus C|Anna",
                "009 P43 202401021300",
                "999 4",
            }, handler.Calls);
        }

        [Fact]
        public void A_bad_record_stops_the_reading_with_its_line_number()
        {
            AppSettingsProvider.Initialize(new NameValueCollection());
            var error = Assert.Throws<UIApplicationException>(() => new ChangeRecordsReaderCB(new StringReader(Start + "\n" + Person("X"))).Parse(new Handler()));
            Assert.Equal("Ukendt Køn. Køn skal være 'M' eller 'K'. Fandt Køn: X (linie 2)", error.Message);

            error = Assert.Throws<UIApplicationException>(() => new ChangeRecordsReaderCB(new StringReader(Start + "\n" + End + "\n123")).Parse(new Handler()));
            Assert.Equal("Unknown RecordType: 123 (linie 3)", error.Message);
            error = Assert.Throws<UIApplicationException>(() => new ChangeRecordsReaderCB(new StringReader(End)).Parse(new Handler()));
            Assert.StartsWith("Første CPR linie indholder ikke RecordType 000", error.Message);
        }
    }
}
