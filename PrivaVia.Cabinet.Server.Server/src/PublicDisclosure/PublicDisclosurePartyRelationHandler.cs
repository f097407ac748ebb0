/*
 * Adds, lists and removes the party links of a public disclosure, keyed by its case node id.
 * Saving only inserts; a link that already exists is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class PublicDisclosurePartyRelationHandler
	{
		private readonly GenericHandler<PublicDisclosurePartyRelation> Handler;
		private readonly ICurrentUserInformation CurrentUserInformation;
		
		public PublicDisclosurePartyRelationHandler()
		{
			CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
			Handler = new GenericHandler<PublicDisclosurePartyRelation>();
		}

		public List<PublicDisclosurePartyRelation> GetPartiesOnPublicDisclosure(long publicDisclosureId)
		{
			// The argument is compared with PublicDisclosureCaseNodeId, so callers pass the case
			// node id.
			return Handler.Read("PublicDisclosureCaseNodeId = @param1", publicDisclosureId);
		}

		/// <summary>
		/// The triple of case node, party and type is checked first. A match means nothing is
		/// written, so repeated saves do not create duplicate rows, and an existing row is never
		/// updated.
		/// </summary>
		public void SavePartyOnPublicDisclosure(PublicDisclosurePartyRelation partyRelation)
		{
			const string sqlWhere = "PublicDisclosureCaseNodeId = @param1 AND PartyId = @param2 AND Type = @param3";
			var partyExists = Handler.Read(sqlWhere, partyRelation.PublicDisclosureCaseNodeId, partyRelation.PartyId, partyRelation.Type).FirstOrDefault();
			if (partyExists == null)
				Handler.Create(partyRelation);
		}

		/// <summary>
		/// Removes every party link for the case in one delete.
		/// </summary>
		public void HandlePublicDisclosureDeleted(long caseNodeId)
		{
			Handler.Delete("PublicDisclosureCaseNodeId = @param1", caseNodeId);
		}
    }
}
