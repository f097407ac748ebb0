/*
 * Extends log4net's ILog with Info overloads that log one performance measurement, whole or as
 * separate fields.
 */
using PrivaVia.Cabinet.Server.Server.Performance;
using log4net;
using System;

namespace PrivaVia.Cabinet.Server.Server.Performance.Log
{
    public interface ITestDataItemLog : ILog
   {
      void Info(TestDataItem item);
      void Info(string testCaseName, TestDataType testDataType, string webMethodName, DateTime timeStamp, long value);
   }
}
