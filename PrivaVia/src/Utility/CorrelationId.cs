namespace PrivaVia.Utility
{
    /// <summary>
    /// Names the record that owns dependent rows: the kind of owner and its id.
    /// </summary>
    public class CorrelationId
    {
        public string Type { get; }
        public long ID { get; }

        public CorrelationId(string type, long id)
        {
            Type = type;
            ID = id;
        }
    }
}
