/*
 * log4net ILog extended with an Info overload that takes a TestDataItem.
 */
using log4net;


namespace PrivaVia.Cabinet.Server.Server.Performance.Log
{
    public interface ITestDataItemLog : ILog
    {
        void Info(TestDataItem item);
    }
}
