/*
 * Orders strings so that embedded digit runs compare by numeric value, putting "file9" before
 * "file10". Either constructor fixes a culture, whose native digits define what counts as a digit.
 * It also fixes a comparison delegate, used both for single-character steps and for the
 * whole-string fallback. Compare walks both strings with one shared index and returns once numeric
 * runs differ or no run can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

namespace PrivaVia.StringUtility
{
    public class NaturalSortComparer : IComparer<string>
    {
        private Func<string, int, string, int, int, int> baseCompare;
        private CultureInfo culture;

        public NaturalSortComparer(StringComparison comparisionType = StringComparison.CurrentCulture)
        {
            if (comparisionType == StringComparison.CurrentCulture || comparisionType == StringComparison.CurrentCultureIgnoreCase)
            {
                culture = CultureInfo.CurrentCulture;
            }
            else if (comparisionType == StringComparison.InvariantCulture || comparisionType == StringComparison.InvariantCultureIgnoreCase)
            {
                culture = CultureInfo.InvariantCulture;
            }
            else
            {
                // Ordinal types are rejected since the culture field is needed for digits and
                // parsing.
                throw new ArgumentException("Ordinal sort not allowed!", "comparisionType");
            }

            baseCompare = (x, xidx, y, yidx, len) => string.Compare(x, xidx, y, yidx, len, comparisionType);
        }

        public NaturalSortComparer(CultureInfo culture, CompareOptions options = CompareOptions.None)
        {
            this.culture = culture;
            baseCompare = (x, xidx, y, yidx, len) => string.Compare(x, xidx, y, yidx, len, culture, options);
        }

        public int Compare(string x, string y)
        {
            // Only the first character of each native digit string is used, so digit runs are
            // tested one character at a time.
            char[] digits = culture.NumberFormat.NativeDigits.Select(s => s[0]).ToArray();
            int idx = 0;

            while (true)
            {
                // Skips characters that compare equal and are not digits in x, stopping at the
                // first difference or digit.
                while (idx < x.Length && idx < y.Length &&
                    (baseCompare(x, idx, y, idx, 1) == 0 && (!digits.Contains(x[idx]) || !digits.Contains(x[idx]))))
                {
                    idx++;
                }

                // The numeric comparison happens only when both strings have a digit at the same
                // index; otherwise the whole strings are compared by the delegate.
                if (idx != x.Length && idx != y.Length && digits.Contains(x[idx]) && digits.Contains(y[idx]))
                {
                    int tmpIdx = idx;
                    while (tmpIdx < x.Length && digits.Contains(x[tmpIdx]))
                    {
                        tmpIdx++;
                    }

                    int tmpIdy = idx;
                    while (tmpIdy < y.Length && digits.Contains(y[tmpIdy]))
                    {
                        tmpIdy++;
                    }

                    // using UInt64 to ensure enough space
                    UInt64 numX = 42;
                    UInt64 numY = 42;

                    if (!UInt64.TryParse(x.Substring(idx, tmpIdx - idx),
                        NumberStyles.None,
                        culture.NumberFormat,
                        out numX) || !UInt64.TryParse(y.Substring(idx, tmpIdy - idx),
                        NumberStyles.None,
                        culture.NumberFormat,
                        out numY))
                    {
                        // A run that fails to parse, for example one too long for UInt64, falls
                        // back to the whole-string comparison.
                        return baseCompare(x, 0, y, 0, Int32.MaxValue);
                    }
                    else
                    {
                        if (numX > numY)
                        {
                            return 1;
                        }
                        else if (numX < numY)
                        {
                            return -1;
                        }
                        else if (tmpIdy != tmpIdx)
                        {
                            // Handles equal values with different run lengths. "a01" against "a1"
                            // gives (2-1)-(3-1) = -1, so the run with more leading zeros sorts
                            // first.
                            return (tmpIdy - idx) - (tmpIdx - idx);
                        }
                        else
                        {
                            // Both runs ended at the same index, so scanning resumes just past
                            // them.
                            idx = tmpIdx;
                        }
                    }
                }
                else
                {
                    return baseCompare(x, 0, y, 0, Int32.MaxValue);
                }
            }
        }
    }
}
