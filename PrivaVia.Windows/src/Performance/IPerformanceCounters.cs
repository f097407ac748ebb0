namespace PrivaVia.Logging.Logs
{
    /// <summary>
    /// Performance counters that the server updates by name.
    /// </summary>
    public interface IPerformanceCounters
    {
        void IncrementBy(string counterName, long value);
    }
}
