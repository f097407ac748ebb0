using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
	/// <summary>
	/// Used by the macaroons. Representative (typically organization) or recipient (typically person) to which you can have the authority to do things on behalf of.
	/// The id is typically an organization-id.
	/// The id stored in macaroons is a long. Organizations are currently represented by an int Id. The nodeid is currently tied to the organization
	/// that is being represented.
	/// </summary>
	public class AuthorityId
	{
		/// <summary>
		/// Holds the raw organization or node id; only NodeId is exposed.
		/// </summary>
		protected long Id { get; set; }
	    protected AuthorityIdEnumType AuthorityIdType { get; set; } // not using this.
		public long NodeId { get; protected set; }

	    public static AuthorityId FromOrganizationId(int organizationId)
	    {
	        return new AuthorityId(organizationId, AuthorityIdEnumType.OrganizationId);
	    }

	    public static AuthorityId FromNodeId(long nodeId)
	    {
	        return new AuthorityId(nodeId, AuthorityIdEnumType.NodeId);
	    }

		protected AuthorityId(long id, AuthorityIdEnumType authorityIdType)
		{
			Id = id;
		    AuthorityIdType = authorityIdType;
		    // Organization ids are resolved to a folder node id right away, so this constructor
		    // needs the database; node ids are kept as given.
		    if (authorityIdType == AuthorityIdEnumType.OrganizationId)
			    NodeId = Members.EsdhOrganization.GetRegistrationOrganizationFolderNodeId((int)id);
		    else 
                NodeId = id;
	    }

	   

	    protected enum AuthorityIdEnumType
	    {
	        OrganizationId,
            NodeId,
	    }

	   
	}
}
