namespace PrivaVia.Product.F2.Common.Cases
{
    public abstract class BaseCaseArgs
    {
        /// <summary>
        ///   Used to identify the transaction. In F2, this is the ID of the case node.
        /// </summary>
        public long CaseNodeId { get; set; }
    }
}
