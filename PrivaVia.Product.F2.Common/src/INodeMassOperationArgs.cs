namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Base class for massperation called on a folder 
    /// </summary>
    public interface INodeMassOperationArgs
    {
        // The node Id of the folder 
        long NodeId { get; set; }
    }
}
