namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// DocId says which document the Result belongs to when several results are returned.
    /// </summary>
    public class BoolResult
    {
        /// <summary>
        /// Optional major entity in queries,
        /// </summary>
        public int? DocId { get; set; }
        public bool Result { get; set; }
    }
}
