/*
 * Collects ADO.NET statistics from a SqlConnection around a database call and reports them.
 * Callers enable and reset statistics before the work, then call one of the two logging methods,
 * each of which turns statistics off again. LogStatisticsToPerfCounterAndDB feeds performance
 * counters, the log4net thread context and, during a named test run, the TestDataItem table.
 * LogStatisticsToDBUsingLog4Net sends the same per-key items through the TestDataItem logger
 * instead.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Performance.Log;
using PrivaVia.Utility;
using PrivaVia.Windows.Performance;
using PrivaVia.Logging.Logs;
using System;
using System.Collections;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.Performance
{
   public class SqlTransactionStatistics
   {
      private static readonly ITestDataItemLog TestDataItemLogger = TestDataItemLogManager.GetLogger();
      private TestDataItemHandler Handler = new TestDataItemHandler();
      private CPerformanceCounters Cpc = CPerformanceCounters.Instance;

      /// <summary>
      /// Recording test data needs three things: performance counters enabled, a current test name
      /// set, and a non-null connection.
      /// </summary>
      public bool CheckAppSettingAndTestNameAndSqlConnection(SqlConnection sqlConnection)
      {
         return PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled
     && CPerformanceCounters.CurrentTestName != null
     && sqlConnection != null;
      }

      public void EnableAndResetStatistics(SqlConnection sqlConnection)
      {
         if (PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled)
         {
            sqlConnection.StatisticsEnabled = true;
            sqlConnection.ResetStatistics();
         }
      }

      public void LogStatisticsToPerfCounterAndDB(SqlConnection sqlConnection, string webMethodName)
      {
         if (PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled)
         {
            IDictionary stats = sqlConnection.RetrieveStatistics();

            IPerformanceCounters instance = ObjectContainer.Instance.Resolve<IPerformanceCounters>();

            instance.IncrementBy("Database Server Calls", Convert.ToInt64(stats["ServerRoundtrips"]));
            instance.IncrementBy("Transaction time", Convert.ToInt64(stats["ConnectionTime"]));
            instance.IncrementBy("Database: server network time", Convert.ToInt64(stats["NetworkServerTime"]));
            instance.IncrementBy("Database: ExecutionTime", Convert.ToInt64(stats["ExecutionTime"]));
            // Every statistic is copied as a string into log4net's logical thread context, so
            // later log events on this flow can include it.
            foreach (string key in stats.Keys)
            {
               log4net.LogicalThreadContext.Properties[key] = (stats[key]).ToString();
            }

            if (CheckAppSettingAndTestNameAndSqlConnection(sqlConnection))
            {
               foreach (string key in stats.Keys)
               {
                  Cpc.IncrementBy(key, Convert.ToInt64(stats[key]));

                  // Enum.Parse throws ArgumentException if a statistics key is not the name of a
                  // TestDataType member, so the enum must cover every key the connection returns.
                  TestDataItem item = new TestDataItem(CPerformanceCounters.CurrentTestName, (TestDataType)Enum.Parse(typeof(TestDataType), key),
                     DateTime.Now, Convert.ToInt64(stats[key]), webMethodName);

                  this.Handler.Create(item);
               }
            }

            // Reached only when counters are enabled; otherwise the statistics setting is left as
            // it was.
            sqlConnection.StatisticsEnabled = false;
         }
      }

      public void LogStatisticsToDBUsingLog4Net(SqlConnection sqlConnection, string webMethodName = "")
      {
         if (CheckAppSettingAndTestNameAndSqlConnection(sqlConnection))
         {
            IDictionary stats = sqlConnection.RetrieveStatistics();

            foreach (string key in stats.Keys)
            {
               TestDataItem item = new TestDataItem(CPerformanceCounters.CurrentTestName, (TestDataType)Enum.Parse(typeof(TestDataType), key),
                  DateTime.Now, Convert.ToInt64(stats[key]), webMethodName);

               TestDataItemLogger.Info(item);
            }

            // Unlike in the other method, this runs only when the full check passes.
            sqlConnection.StatisticsEnabled = false;
         }
      }

   }
}
