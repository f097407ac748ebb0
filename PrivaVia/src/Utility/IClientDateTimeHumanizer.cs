/*
 * Adds client–server time handling to the shared date formatting: minute differences in each
 * direction, conversion of plain and nullable values to either side, and the current server time.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public interface IClientDateTimeHumanizer : ICommonDateTimeHumanizer
	{
      #region TimeDifference

      /// <summary>
      /// The time differences are whole minutes returned as int.
      /// </summary>
      int GetClientToServerTimeDifferenceInMinutes(DateTime clientTime);
      int GetServerToClientTimeDifferenceInMinutes(DateTime serverTime);

      #endregion

      #region to server time

      DateTime ToServerTime(DateTime dateTime);
      Nullable<DateTime> ToServerTime(Nullable<DateTime> dateTime);

      #endregion

      #region to client time

      DateTime ToClientTime(DateTime dateTime);
      Nullable<DateTime> ToClientTime(Nullable<DateTime> dateTime);

      #endregion

      #region server now

      DateTime ServerTimeNow();

      /// <summary>
      /// Gives the server's current time expressed in client time.
      /// </summary>
      DateTime ServerTimeNowToClientTime();

      #endregion
	}
}
