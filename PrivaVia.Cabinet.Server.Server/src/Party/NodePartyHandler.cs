/*
 * Reads the parties attached to a node from the nodeParty table and returns them as
 * DBListNodeParty rows. Every query fills the {0} slot of one shared SQL template from
 * GetNodePartySQL with a WHERE fragment, binds parameters, runs it through DBHandler and maps the
 * rows with GenericHandler. The list methods go through GetNodeParties, which adds the active-row
 * node filter and a per-party-type row limit. GetNodePartyFromId supplies its own filter for a
 * single id. The template needs @count, @userStaffId and @addressListOwnerTrustCode bound on every
 * call.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using log4net;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    public class NodePartyHandler
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved once when the handler is constructed, so an instance keeps the user context it
        /// was created under. Only GetNodePartyFromId reads it.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;

        /// <summary>
        /// Get a list of node persons with specific roles.
        /// </summary>
        /// <param name="dossierId">Dossier to get people from</param>
        /// <param name="count">Amount to get</param>
        /// <param name="staffId">The staff id of the user</param>
        /// <returns></returns>
        public List<DBListNodeParty> GetFromToReplyToCCBCCListNodeParty(long dossierId, int count, int staffId)
        {
            // The integer values of the five party types are formatted straight into the fragment
            // as literals, giving an IN list that GetNodeParties appends with "and".
            string extraWhere = string.Format("nodeParty.PartyType in ({0}, {1}, {2}, {3}, {4})",
                            (int)PartyType.Sender,
                            (int)PartyType.Receiver,
                            (int)PartyType.CopyTo,
                            (int)PartyType.ReplyTo,
                            (int)PartyType.BCCReceiver);
            // The template's isPrivateForMe column uses @userStaffId, which GetNodeParties does
            // not bind itself, so each list method passes it here.
            var parameters = new Dictionary<string, object>
            {
                { "@userStaffId", staffId }
            };
            // count limits rows per party type, not overall. With count 2, a node with three
            // receivers and one sender yields two receivers and the sender.
            return GetNodeParties(dossierId, count, extraWhere, parameters);
        }

        /// <summary>
        /// Get a list of to nodeparties
        /// </summary>
        /// <param name="dossierId"></param>
        /// <returns></returns>
        public DBListNodeParty[] GetToListNodeParty(long dossierId, int staffId)
        {
            string extraWhere = string.Format("nodeParty.PartyType = {0}",
                            (int)PartyType.Receiver);
            var parameters = new Dictionary<string, object>
            {
                { "@userStaffId", staffId }
            };
            // int.MaxValue lifts the per-type row limit, so every active receiver is returned.
            return GetNodeParties(dossierId, int.MaxValue, extraWhere, parameters).ToArray();
        }

        /// <summary>
        /// Get a list of cc nodeparties
        /// </summary>
        /// <param name="dossierId"></param>
        /// <returns></returns>
        public DBListNodeParty[] GetCCListNodeParty(long dossierId, int staffId)
        {
            string extraWhere = string.Format("nodeParty.PartyType = {0}",
                            (int)PartyType.CopyTo);
            var parameters = new Dictionary<string, object>
            {
                { "@userStaffId", staffId }
            };
            // Same as the receiver list but for copy-to parties, again without a row limit.
            return GetNodeParties(dossierId, int.MaxValue, extraWhere, parameters).ToArray();
        }

        private string GetNodePartySQL()
        {
            // The inner query numbers rows within each party type by nodeParty id, and the outer
            // filter keeps rows up to @count, ordered by docid. SpecificSender and
            // SpecificReceiver are self-joins on rows that point back through matchesNodeParty,
            // filled only for the sender and receiver types. isDistributionList, isPrivate and
            // isPrivateForMe are computed only for organizations and are 0 otherwise.
            // isPrivateForMe is 1 when the user has a membership with the address-list-owner trust
            // code in the party's top organization. The {0} slot follows the last join, so the
            // fragment must begin with WHERE.
            return @"
select * from
(
select 
ROW_NUMBER() OVER(PARTITION BY nodeParty.partytype order by nodeparty.id ) rowNumber ,  
 
                nodeParty.id,
                nodeParty.docId,
                nodeParty.membershipId,
                nodeParty.isOrganization,
                (select docTitle from Organization where OrganizationId=(SELECT orgId FROM membership WHERE Id=nodeParty.MembershipId)) membershipOrganizationTitle,
                nodeParty.[name],
                nodeParty.[role],
                (SELECT TrustName from TrustCode WHERE TrustCode=(SELECT TrustCode FROM membership WHERE Id=nodeParty.MembershipId)) TrustName,
                (SELECT docActive FROM Doc WHERE id = nodeParty.docId) AS RegistryPartyActive,
                nodeParty.eMail,
                nodeParty.partyType,
                nodeParty.sentByEmailAdress,
                nodeParty.sentByName,
                nodeParty.telefax,
                nodeParty.web,
                nodeParty.contactPerson,
                CASE WHEN nodeParty.isOrganization = 1 THEN
                  isnull(organizationType.isContactGroup, 0) 
                ELSE
                  CAST(0 as bit)
                END isDistributionList,
                CASE 
                  WHEN nodeParty.PartyType = " + (int)PartyType.Sender + @"
                  THEN SpecificSender.id
                  WHEN nodeParty.PartyType = " + (int)PartyType.Receiver + @"
                  THEN SpecificReceiver.id
                  ELSE NULL
                END AS SpecificPartyId,
                CASE 
                  WHEN nodeParty.PartyType = " + (int)PartyType.Sender + @"
                  THEN SpecificSender.name
                  WHEN nodeParty.PartyType = " + (int)PartyType.Receiver + @"
                  THEN SpecificReceiver.name
                  ELSE NULL
                END AS SpecificPartyName,
                CASE 
                  WHEN nodeParty.PartyType = " + (int)PartyType.Sender + @"
                  THEN SpecificSender.email
                  WHEN nodeParty.PartyType = " + (int)PartyType.Receiver + @"
                  THEN SpecificReceiver.email
                  ELSE NULL
                END AS SpecificPartyEmail,
            org.protectedAddress,
            org.CPRStatusCode,
            CASE
              WHEN nodeParty.isOrganization = 1
              THEN isnull((SELECT isPrivate FROM GetOrganizationTypeforOrganization(org.organizationTopOrgId)), 0)
              ELSE CAST(0 as bit)
            END AS isPrivate,
            (CASE WHEN nodeParty.isOrganization = 1 
                  THEN
                  isnull((SELECT TOP 1 CAST(1 AS bit) FROM Membership WHERE orgId = org.OrganizationTopOrgId AND trustcode=@addressListOwnerTrustCode and Membership.StaffId = @userStaffId), CAST(0 as bit))
                  ELSE CAST(0 as bit)
                  END) AS isPrivateForMe
          from nodeParty 
          join node on node.id=nodeParty.NodeId 
          left outer join nodeParty SpecificSender on  SpecificSender.nodeId = nodeParty.nodeId AND SpecificSender.matchesNodeParty = nodeParty.id AND SpecificSender.PartyType = 11
          left outer join nodeParty SpecificReceiver on  SpecificReceiver.nodeId = nodeParty.nodeId AND SpecificReceiver.matchesNodeParty = nodeParty.id AND SpecificReceiver.PartyType = 12
          left outer join organization org ON org.organizationId = nodeParty.docId
          left outer join organizationType ON org.organizationType = organizationType.name {0} ) xx
          where rowNumber<=@count order by docid";
        }

        /// <summary>
        /// Gets a SpecificParty from the NodePartyId
        /// </summary>
        /// <param name="nodePartyId"></param>
        /// <returns></returns>
        public ListNodeParty GetSpecificParty(long? nodePartyId)
        {
            // A null id short-circuits to null without running a query.
            if (!nodePartyId.HasValue) return null;

            var nodeParty = GetNodePartyFromId(nodePartyId.Value);

            // A missing or filtered-out row gives null; otherwise the database row is converted
            // with GetNodeParty(null).
            if (nodeParty == null) return null;
            else return nodeParty.GetNodeParty(null);

        }

        /// <summary>
        /// Gets a single ListNodeParty from the provided Id
        /// </summary>
        /// <param name="nodePartyId"></param>
        /// <returns></returns>
        public DBListNodeParty GetNodePartyFromId(long nodePartyId)
        {

            // Starts with "where" itself because the template has none. As in the list queries,
            // inactive rows and rows with FromDistributionListId set are excluded.
            string extraWhere = " where nodeparty.id = @nodePartyId AND nodeParty.active = 1 AND nodeParty.FromDistributionListId is NULL";
            string sql = string.Format(GetNodePartySQL(), extraWhere);
            var DBHandler = new DBHandler();
            SqlCommand sqlCommand = DBHandler.BuildCommand(sql);
            sqlCommand.Parameters.AddWithValue("@nodePartyId", nodePartyId);
            // @count 1 keeps only the first numbered row in its party type, which is all a
            // single-id filter needs.
            sqlCommand.Parameters.AddWithValue("@count", 1);
            // Binds the current user's staff id from the context resolved at construction.
            sqlCommand.Parameters.AddWithValue("@userStaffId", CurrentUserInformation.CurrentUserInfo.StaffId);
            sqlCommand.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);

            var ds = DBHandler.SqlQuery(sqlCommand);
            var dt = ds.Tables[0];

            var h = new GenericHandler<DBListNodeParty>();
            var nodeParties = h.Read(dt.Rows);
            // Returns null when no row matched.
            return nodeParties.FirstOrDefault();
        }


        /// <summary>
        /// Get a list of node parties with specific roles.
        /// </summary>
        /// <param name="nodeId">Node to get people from</param>
        /// <param name="count">Amount to get</param>
        /// <returns></returns>
        private List<DBListNodeParty> GetNodeParties(long nodeId, int count, string extraWhere, Dictionary<string, object> parameters)
        {
            StringBuilder sb = new StringBuilder();
            // Base filter applied to every list query: active rows on this node that did not come
            // from a distribution list.
            sb.Append(" where nodeParty.active=1 and nodeParty.nodeId=@nodeId and nodeParty.FromDistributionListId is NULL");

            // The caller's fragment is joined with "and", so it must be a bare condition without
            // WHERE.
            if (!string.IsNullOrEmpty(extraWhere))
                sb.AppendFormat(" and {0}", extraWhere);

            string sql = string.Format(GetNodePartySQL(), sb.ToString());
            var DBHandler = new DBHandler();
            SqlCommand sqlCommand = DBHandler.BuildCommand(sql);
            sqlCommand.Parameters.AddWithValue("@nodeId", nodeId);
            sqlCommand.Parameters.AddWithValue("@count", count);
            sqlCommand.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);

            if (parameters != null)
            {
                // Caller parameters are added after the fixed ones, so callers can bind names that
                // their fragment or the template uses.
                foreach (var parameter in parameters) sqlCommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }

            var ds = DBHandler.SqlQuery(sqlCommand);
            var dt = ds.Tables[0];

            var h = new GenericHandler<DBListNodeParty>();
            var nodeParties = h.Read(dt.Rows);
            return nodeParties;

        }
    }
}
