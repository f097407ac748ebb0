/*
 * Turns case numbers of the form "A-B" into sortable values. GetCaseNumberSortFriendly maps a case
 * number to one double. F2CaseNumberComparer compares two case numbers as integers, first part
 * before second. Null, empty or "unknown" in any letter case sorts before every real case number.
 * Both methods need at least two parts separated by '-'; with fewer, reading the second part
 * throws IndexOutOfRangeException.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers.Utility
{
    /// <summary>
    /// Return the double number presentation of the case number
    /// </summary>
    public static class F2CaseNumberComparisonUtilities
    {
        /// <summary>
        /// Returns the first part plus 1 - 1/second. For "12-4" that gives 12 + 0.75 = 12.75, and
        /// "12-5" gives 12.8, so a larger second part sorts higher within the same first part. Null
        /// returns 0.
        /// </summary>
        public static double GetCaseNumberSortFriendly(string caseNumber)
        {
            if (caseNumber == null)
            {
                return 0;
            }
            else
            {
                var parts = caseNumber.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                return double.Parse(parts[0].Trim()) + (1 - ((double)1 / double.Parse(parts[1].Trim())));
            }
        }
    }

    public class F2CaseNumberComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Both arguments must be non-null, because ToLower is called on each before the empty
            // checks.
            var xCaseNumber = x.ToLower() == "unknown" ? null : x;
            var yCaseNumber = y.ToLower() == "unknown" ? null : y;

            if (string.IsNullOrEmpty(xCaseNumber) && string.IsNullOrEmpty(yCaseNumber))
                return 0;
            else if (string.IsNullOrEmpty(xCaseNumber))
                return -1;
            else if (string.IsNullOrEmpty(yCaseNumber))
                return 1;
            else
            {
                // Unlike GetCaseNumberSortFriendly, this split keeps empty entries and does not
                // trim, so spaces or a doubled '-' make int.Parse throw.
                var xSplits = xCaseNumber.Split(['-']);
                var ySplits = yCaseNumber.Split(['-']);

                var xYear = int.Parse(xSplits[0]);
                var yYear = int.Parse(ySplits[0]);

                var xCaseId = int.Parse(xSplits[1]);
                var yCaseId = int.Parse(ySplits[1]);

                if (xYear < yYear)
                    return -1;
                else if (xYear > yYear)
                    return 1;
                else
                {
                    // Compares numerically, so "2020-3" comes before "2020-12", where a plain text
                    // comparison would put "12" first.
                    if (xCaseId < yCaseId)
                        return -1;
                    else if (xCaseId > yCaseId)
                        return 1;
                    else
                        return 0;
                }
            }
        }
    }
}
