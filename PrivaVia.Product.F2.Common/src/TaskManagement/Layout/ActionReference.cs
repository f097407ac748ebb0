namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// An action a layout refers to, with the record type and list field it runs on (null for a
    /// global action).
    /// </summary>
    public class ActionReference
    {
        public string ActionName { get; set; }
        public string RecordType { get; set; }
        public string DataSource { get; set; }
    }
}
