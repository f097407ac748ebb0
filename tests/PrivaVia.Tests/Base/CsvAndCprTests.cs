/*
 * Checks how the CSV line runner handles errors, along with the CPR number validation and the age
 * arithmetic.
 */
using PrivaVia.CPR;
using PrivaVia.CSV;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class CsvAndCprTests
    {
        [Fact]
        public void CsvLineRunner_hands_each_line_on_and_returns_failed_lines_with_their_error()
        {
            var seen = new List<string>();
            var lines = new List<string> { "name;cpr", "Anna;0101801234", "", "Bo;" };
            var runner = new CsvLineRunner(lines, line =>
            {
                seen.Add(line.GetRequiredString(0));
                if (line.LineNo > 0 && !CPRUtility.ValidateCPR(line.GetOptionalString(1) ?? ""))
                    throw new CsvException("Ugyldigt CPR-nummer i linje {0}", line.LineNo);
            }, separators: new[] { ';' }, hasHeader: true);

            var unhandled = runner.Run();

            Assert.Equal(new[] { "name", "Anna", "Bo" }, seen);
            var failed = Assert.Single(unhandled);
            Assert.StartsWith("Bo;", failed);
            // The empty line is neither handed on nor counted, so the runner gives the Bo line the
            // number 2. The failed entry is the raw line followed by its error text.
            Assert.Contains("Ugyldigt CPR-nummer i linje 2", failed);
        }

        [Fact]
        public void CsvLineRunner_returns_the_line_that_broke_the_run_and_the_rest_after_a_leading_empty_line()
        {
            var lines = new List<string> { "", "Anna", "Bo", "Carl" };
            var runner = new CsvLineRunner(lines, line =>
            {
                if (line.GetRequiredString(0) == "Bo")
                    throw new InvalidOperationException("not a csv error");
            }, separators: new[] { ';' });

            // An exception that is not a CsvException ends the run, and Run returns the line that
            // threw together with every line after it.
            Assert.Equal(new[] { "Bo", "Carl" }, runner.Run());
        }

        [Fact]
        public void ValidateCPR_checks_length_digits_and_date()
        {
            Assert.True(CPRUtility.ValidateCPR("010180-1234"));
            Assert.False(CPRUtility.ValidateCPR("310280-1234")); // no 31 February
            Assert.False(CPRUtility.ValidateCPR("0101801234x"));
            Assert.False(CPRUtility.ValidateCPR("01018012"));
        }

        [Fact]
        public void GetAge_counts_the_year_from_the_birthday_itself()
        {
            // Born 2 March 1980: on 1 March 2010 the 30th birthday has not yet come, so the age is
            // 29.
            Assert.Equal(29, CPRUtility.GetAge("0203801234", new DateTime(2010, 3, 1)));
            Assert.Equal(30, CPRUtility.GetAge("0203801234", new DateTime(2010, 3, 2)));
            // The seventh digit 4 with year 03 means 2003.
            Assert.Equal(7, CPRUtility.GetAge("0102034321", new DateTime(2010, 2, 1)));
        }

        [Fact]
        public void GetAge_places_a_seventh_digit_9_with_a_year_from_37_in_the_1900s()
        {
            // A seventh digit of 9 with year 65 gives 1965, so the age on 1 February 2010 is 45.
            Assert.Equal(45, CPRUtility.GetAge("0101659234", new DateTime(2010, 2, 1)));
        }
    }
}
