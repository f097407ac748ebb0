using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.CPR
{
    public class CPRUtility
    {
        /// <summary>
        /// Matches ddmmyy plus four digits, with an optional '-' or '+' after the date. Day and
        /// month ranges are checked but not days per month, so 310299-1234 still matches.
        /// </summary>
        private static Regex CPRRegex = new Regex(@"\b(0[1-9]|[12]\d|3[01])(0[1-9]|1[0-2])\d{2}[-+]?\d{4}\b");

        /// <summary>
        /// Converts ddLLaaHH or ddLLaaaa to System.DateTime where d = Date, L = Month, a = Last two year digits, H = Hour, a = All four year digits
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        public static DateTime GetCPRDateFromString(String dateString)
        {
            // Despite the summary, the 12-character form is read as yyyyMMddHHmm and the
            // 8-character form as yyyyMMdd, year first. Other lengths throw CriticalException, and
            // non-numeric parts throw FormatException from Int32.Parse.
            if (dateString.Length == 12)
            {
                return new DateTime(Int32.Parse(dateString.Substring(0, 4)),
                                    Int32.Parse(dateString.Substring(4, 2)),
                                    Int32.Parse(dateString.Substring(6, 2)),
                                    Int32.Parse(dateString.Substring(8, 2)),
                                    Int32.Parse(dateString.Substring(10, 2)), 0);
            }
            else if (dateString.Length == 8)
            {
                return new DateTime(Int32.Parse(dateString.Substring(0, 4)),
                                    Int32.Parse(dateString.Substring(4, 2)),
                                    Int32.Parse(dateString.Substring(6, 2)),
                                    0, 0, 0);
            }
            else
                throw new CriticalException(String.Format("Unknown date format. Got '{0}'", dateString));
        }

        /// <summary>
        /// Simpel CPR validering.
        /// </summary>
        /// <param name="cpr"></param>
        /// <returns></returns>
        public static bool ValidateCPR(string cpr)
        {
            if (string.IsNullOrEmpty(cpr)) { return false; }

            // The hyphen is removed before trimming, so surrounding whitespace is still cut off
            // afterwards. A '+' separator is not removed and fails the length check.
            cpr = cpr.Replace("-","");
            cpr = cpr.Trim();

            if (cpr.Length != 10)
                return false;

            try
            {
                // ToDate turns bad dates and non-digits in the first seven characters into null.
                // long.Parse then checks that all ten characters are digits.
                if (!ToDate(cpr).HasValue)
                    return false;

                var x = long.Parse(cpr); //Check if the cpr is all numbers
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Converts a CPR number with a ddmmyy date prefix to a DateTime object.
        /// In ambiguous case, the date is resolved by assuming the date specifies an age under 100
        /// </summary>
        public static DateTime? ToDate(string cpr)
        {
            if (cpr == null)
                throw new ArgumentException("Intet CPR-nummer sat", "cpr");
            try
            {
                var dd = int.Parse(cpr.Substring(0, 2));
                var mm = int.Parse(cpr.Substring(2, 2));
                var yy = int.Parse(cpr.Substring(4, 2));

                var century = 19;
                var lastDigit = 0;

                // Der har kun ændret sig noget såfremt tjek tallet (10) bruges, så derfor har det ingen betydning når tallet ikke bliver brugt
                if (int.TryParse(cpr.Substring(6, 1), out lastDigit))
                {
                    // The seventh digit picks the century. 5-8 with yy 58-99 gives 18xx, and 4-9
                    // with yy 00-36 gives 20xx. For example, 010203-4xxx gives 2003 and
                    // 010260-5xxx gives 1860.
                    if (lastDigit < 9 && lastDigit > 4 && yy > 57)
                        century = 18;
                    if (lastDigit < 10 && lastDigit > 3 && yy < 37)
                        century = 20;
                }

                // An impossible day or month, such as 310299, makes the DateTime constructor throw
                // ArgumentOutOfRangeException, which becomes null here. A string shorter than six
                // characters also ends up as null.
                return new DateTime(yy + century * 100, mm, dd);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the age given this CPR number
        /// </summary>
        /// <param name="cpr"></param>
        /// <returns>The person age</returns>
        public static int GetAge(string cpr)
        {
            // Today is taken as the time in Romance Standard Time, not the server's local time, so
            // ages change at local midnight in that zone.
            var dateTimeNow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, "Romance Standard Time");
            return GetAge(cpr, dateTimeNow);
        }
        /// <summary>
        /// Gets the age of the person with the specified cpr at the given date
        /// </summary>
        /// <param name="cpr">CPR</param>
        /// <param name="date">The date at which to calculate the age (Normally a KL message sent date)</param>
        /// <returns></returns>
        public static int GetAge(string cpr, DateTime date)
        {
            var birthDate = ToDate(cpr);
            // An unparseable date gives -1 instead of an exception. A null cpr still throws
            // ArgumentException from ToDate.
            if (! birthDate.HasValue)
                return -1;
            return DateTimeUtility.GetAge(birthDate.Value, date);
        }

        /// <summary>
        /// Strips the hyphen '-' out of a CPR
        /// </summary>
        /// <param name="cpr"></param>
        /// <returns></returns>
        public static string StripCPRHyphen(string cpr)
        {
            if (cpr != null)
            {
                cpr = cpr.Trim();
                // Only an 11-character string that matches the pattern is changed. Anything else
                // is returned trimmed, and null is returned as null.
                if (cpr.Length == 11 && CPRRegex.Match(cpr).Success)
                {
                    cpr = cpr.Substring(0, 6) + cpr.Substring(7, 4);
                }
            }
            return cpr;
        }

        /// <summary>
        /// Removes the hyphen after the six date digits of a whole or partial CPR number, e.g.
        /// "010183-23" gives "01018323"; anything else is returned trimmed, and null as null.
        /// </summary>
        public static string StripCPRPrefixHyphen(string cpr)
        {
            if (cpr == null)
                return null;
            cpr = cpr.Trim();
            if (cpr.Length > 6 && cpr[6] == '-' && cpr.Substring(0, 6).All(char.IsDigit))
                return cpr.Remove(6, 1);
            return cpr;
        }

        /// <summary>
        /// Adds the hyphen '-' into a CPR.
        /// </summary>
        /// <param name="cpr"></param>
        /// <returns></returns>
        public static string AddCPRHyphen(string cpr)
        {
            if (cpr != null)
            {
                cpr = cpr.Trim();
                // Only 10 digits in the date-plus-four form get a hyphen. Other input comes back
                // trimmed but otherwise unchanged.
                if (cpr.Length == 10 && CPRRegex.Match(cpr).Success)
                {
                    cpr = cpr.Substring(0, 6) + "-" + cpr.Substring(6, 4);
                }
            }
            return cpr;
        }

        private static bool IsCPRWithoutHyphen(string cxr)
        {
            if (string.IsNullOrWhiteSpace(cxr))
                return false;
            return cxr.Length == 10 && CPRRegex.Match(cxr).Success;
        }

        /// <summary>
        /// Only a 10-character unhyphenated CPR is masked. Hyphenated or other values pass through
        /// unchanged.
        /// </summary>
        public static string CensorIfCPR(string cxr)
        {
            if (!IsCPRWithoutHyphen(cxr))
                return cxr;
            return CensorCPR(cxr);
        }

        private static string CensorCPR(string cprWithoutHyphen)
        {
            // Keeps ddmm and masks the rest. For example, 0102031234 becomes 0102XXXXXX.
            return cprWithoutHyphen.Substring(0, 4) + "XXXXXX";

        }

        public static string GetAddressLine(string streetName, string streetNo, string floor, string door, bool insertBlankSpace = true)
        {
            int i;
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(streetName)) { return ""; }
            sb.Append(streetName);
            if (!string.IsNullOrWhiteSpace(streetNo))
            {
                // A non-numeric house number such as "012B" becomes "12 B" when insertBlankSpace
                // is set. The last character is assumed to be the letter.
                if (Int32.TryParse(streetNo, out i))
                    sb.Append(" ").Append(streetNo.TrimStart('0').Trim());
                else if (insertBlankSpace)
                    sb.Append(" ").Append(streetNo.Substring(0, streetNo.Length - 1).TrimStart('0') + " " + streetNo[streetNo.Length - 1]);
                else
                    sb.Append(" ").Append(streetNo.TrimStart('0'));
            }
            if (!string.IsNullOrWhiteSpace(floor)) sb.Append(", ").Append(floor.TrimStart('0'));
            if (!string.IsNullOrWhiteSpace(door)) {
                // A numeric door is shown as ", -5". Any other door value is appended after a
                // space.
                if (Int32.TryParse(door, out i))
	                sb.Append(", -").Append(door.TrimStart('0'));
                else
                    sb.Append(" ").Append(door.TrimStart('0'));
            }

            // If the line is longer than 34 characters, it is rebuilt once without the inserted
            // letter space. The second call cannot recurse again because insertBlankSpace is then
            // false.
            if (insertBlankSpace && sb.Length > 34)
                return GetAddressLine(streetName, streetNo, floor, door, false);

            return sb.ToString();
        }

        /// <summary>
        /// Falls back to the CPR when the name is blank.
        /// </summary>
        public static string GetName(string name, string cpr)
        {
            if (string.IsNullOrWhiteSpace(name))
                return cpr;
            return name;
        }
    }
}
