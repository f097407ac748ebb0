namespace PrivaVia.Product.F2.Common.Interfaces
{
	/// <summary>
	/// Contains default node id property.
	/// </summary>
	public interface INodeId
	{
		/// <summary>
		/// Id of the node.
		/// </summary>
		long NodeId { get; }
	}
}
