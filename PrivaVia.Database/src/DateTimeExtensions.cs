using System;
using System.Data.SqlTypes;
using PrivaVia.Log;

namespace PrivaVia.Database
{
    public static class DateTimeExtensions
    {
        private static ILog Logger { get; } = LogManager.GetLogger(typeof(DateTimeExtensions));

        /// <summary>
        /// Returns a boolean of whether or not the DateTime struct is a valid DateTime according to sql. Used for
        /// converting almost any DateTime to a database formatted DateTime.
        /// </summary>
        /// <param name="dateTime">The DateTime to check for validity.</param>
        /// <param name="errorMessage">
        /// A message to format and log when the DateTime is not valid. The expected
        /// <see cref="SqlTypeException"/> type errors that indicate normal bad DateTime values are logged
        /// informationally, other exceptions as a warning.
        /// </param>
        public static bool IsValidSqlDateTime(
            this DateTime dateTime, string errorMessage = null)
        {
            // errorMessage is a composite format string with the DateTime as {0}. Stray braces in
            // it make string.Format throw before the try block is entered.
            string msg = errorMessage != null
                ? string.Format(errorMessage, dateTime)
                : string.Format("{0} is not a valid SqlDateTime.", dateTime);
            try
            {
                // SqlDateTime covers only 1753-01-01 to 9999-12-31, so the constructor throws
                // SqlTypeException for earlier dates, including DateTime.MinValue.
                new SqlDateTime(dateTime);
                return true;
            }
            catch (SqlTypeException e)
            {
                // if the DateTime exception is a SqlTypeException, it is to be expected to occur because of invalid
                // DateTimes; log it informationally, and otherwise ignore it.
                Logger.Info(msg + " SqlTypeException: " + e.Message);
            }
            catch (Exception e)
            {
                // if another kind of DateTime exception occurs, it isn't a known type; log it as a warning and return
                // false.
                Logger.Warn(msg, e);
            }
            return false;
        }
    }
}
