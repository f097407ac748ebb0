/*
 * Reads and writes TestDataItem rows, mostly through a GenericHandler whose filter strings bind
 * @param1, @param2 and so on to the following arguments in order. SqlTransactionStatistics uses
 * Create to store each measurement.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using System;
using System.Collections.Generic;
using System.Data;

namespace PrivaVia.Cabinet.Server.Server.Performance
{
   public class TestDataItemHandler
   {
      protected GenericHandler<TestDataItem> Handler { get; set; }

      public TestDataItemHandler() : base()
      {
         this.Handler = new GenericHandler<TestDataItem>();
      }

      public TestDataItem Get(long id, bool useLock = false)
      {
         return this.Handler.Get(id, useLock);
      }

      public List<TestDataItem> GetFromTestCaseName(string testCaseName)
      {
         return this.Handler.Read("TestCaseName = @param1", testCaseName);
      }

      public List<TestDataItem> GetFromTestDataType(TestDataType testDataType)
      {
         return this.Handler.Read("TestDataType = @param1", testDataType);
      }

      public IEnumerable<string> GetAllWebMethodNames()
      {
         // Runs raw SQL outside GenericHandler, and strips trailing spaces from each distinct name
         // before returning it.
         DBHandler dbHandler = new DBHandler();
         DataSet dataSet = dbHandler.SqlQuery("SELECT DISTINCT WebMethodName FROM TestDataItem");
         DataTable dataTable = dataSet.Tables[0];
         DataRow[] foundRows = dataTable.Select();

         var result = new List<string>();
         foreach (DataRow row in foundRows)
            result.Add(row.Field<string>(0).TrimEnd(' '));
         return result;
      }

      public List<TestDataItem> GetFromTestCaseNameAndTestDataTypeAndWebMethodName(string testCaseName, TestDataType testDataType, string webMethodName)
      {
         return this.Handler.Read("TestCaseName = @param1 AND TestDataType = @param2 AND WebMethodName = @param3",
            testCaseName, testDataType, webMethodName);
      }

      public List<TestDataItem> GetFromTestCaseNameAndTestDataTypeAndWebMethodNameAndPeriodOfTime(string testCaseName, TestDataType testDataType, string webMethodName, PeriodOfTime periodOfTime, int maxPeriodOfTimeCount = 1)
      {
         // AnyTime applies no time filter and ignores maxPeriodOfTimeCount.
         if (periodOfTime == PeriodOfTime.AnyTime)
         {
            return this.GetFromTestCaseNameAndTestDataTypeAndWebMethodName(testCaseName, testDataType, webMethodName);
         }

         // The enum member's name becomes the DATEDIFF datepart, so every other PeriodOfTime name
         // must be a valid SQL Server datepart.
         string dateToCompare = Enum.GetName(typeof(PeriodOfTime), periodOfTime);

         // Keeps rows of the given test, type and method whose TimeStamp is at most
         // maxPeriodOfTimeCount units before the newest such row. With Day and 1, DATEDIFF counts
         // day boundaries, so rows from the newest row's calendar day and the day before are
         // returned.
         return this.Handler.Read("DATEDIFF(" + dateToCompare + ", TimeStamp, (SELECT MAX(TimeStamp) FROM TestDataItem\r\n       WHERE TestCaseName = @param1 AND TestDataType = @param2 AND WebMethodName = @param3)) <= @param4\r\n       AND TestCaseName = @param1 AND TestDataType = @param2 AND WebMethodName = @param3",
            testCaseName, testDataType, webMethodName, maxPeriodOfTimeCount);
      }

      public long Create(TestDataItem item)
      {
         // Returns the key that GenericHandler.Create produces for the new row, cast to long.
         return (long)this.Handler.Create(item);
      }

      public void Delete(TestDataItem item)
      {
         this.Handler.Delete(item);
      }
   }
}
