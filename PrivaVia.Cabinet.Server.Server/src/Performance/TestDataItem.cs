/*
 * Maps one performance measurement to a row of the TestDataItem table.
 */
using PrivaVia.Database.Generic;
using System;

namespace PrivaVia.Cabinet.Server.Server.Performance
{
    [Relation("TestDataItem")]
   public class TestDataItem
   {
      /// <summary>
      /// Id of TestDataItem
      /// </summary>
      [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
      public long Id { get; protected set; }

      public string TestCaseName { get; protected set; }

      public TestDataType TestDataType { get; protected set; }

      public string WebMethodName { get; protected set; }

      public DateTime TimeStamp { get; protected set; }

      public long Value { get; protected set; }

      /// <summary>
      /// Leaves every property at its default; because the setters are protected, outside the class
      /// only the other constructor fills them.
      /// </summary>
      public TestDataItem() { }

      /// <summary>
      /// Id stays zero here; as an auto-increment primary key, it is assigned by the database.
      /// </summary>
      public TestDataItem(string testCaseName, TestDataType testDataType, DateTime timeStamp, long value, string webMethodName = "")
      {
         this.TestCaseName = testCaseName;
         this.TestDataType = testDataType;
         this.WebMethodName = webMethodName;
         this.TimeStamp = timeStamp;
         this.Value = value;
      }
   }
}
