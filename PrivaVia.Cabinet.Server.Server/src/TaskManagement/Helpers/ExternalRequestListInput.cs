namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
    /// <summary>
    /// A whole list sent under one parameter name.
    /// </summary>
    public class ExternalRequestListInput
    {
        public string Name { get; set; }

        /** Item = row of column name/value pairs. */
        public ExternalRequestInput[][] Values { get; set; }
    }
}
