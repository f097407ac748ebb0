/*
 * Domain event data holding a node id and its user info, set by the constructor and publicly
 * settable afterwards.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
  public class NodeAccessChangedDomainEvent : IDomainEvent
  {
    /// <summary>
    /// id of node
    /// </summary>
    public long NodeId { get; set; }

    /// <summary>
    /// userinfo
    /// </summary>
    public UserInfo UserInfo { get; set; }

    /// <summary>
    /// Takes user info first and node id second, the reverse of the property order.
    /// </summary>
    public NodeAccessChangedDomainEvent (UserInfo userinfo, long nodeId)
    {
      NodeId = nodeId;
      UserInfo = userinfo;
    }
  }
}
