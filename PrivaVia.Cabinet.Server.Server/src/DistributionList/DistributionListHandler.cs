/*
 * Stores and queries the criteria that define a distribution list, and turns those criteria into
 * contact ids. Single-criterion create, read, update and delete calls go through one
 * GenericHandler built in the constructor. The list-level overloads loop over those calls or
 * filter them by DistributionListId. Counting, contact resolution and the external-party check
 * build raw SQL and run it through a new DBHandler each time, so they use neither the shared
 * handler nor the user context. Renaming a list goes through the party registry and
 * OrganizationAPI, after a check on whether the list is private and on the user's privilege.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DistributionList
{
    public class DistributionListHandler : NotificationReceiver
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        #region M E M B E R S

        /// <summary>
        /// User context used for the party lookup and privilege check in
        /// UpdateDistributionListName, and also passed to the logging provider in the constructor.
        /// </summary>
        private EsdhUserInfo userInfo;
        /// <summary>
        /// Shared handler behind every instance CRUD method here; the static methods do not use it.
        /// </summary>
        GenericHandler<DistributionListCriteria> handler;

        #endregion
        #region C O N S T R U C T O R

        /// <summary>
        /// Construct a DistributionListHandler
        /// </summary>
        /// <param name="userInfo">The global user information context.</param>
        public DistributionListHandler(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
            // The relation name is derived from the criteria type and, together with the user,
            // builds the logging provider that is handed to the GenericHandler along with this
            // instance.
            var relationName = GenericHandler<DistributionListCriteria>.GetRelationName(typeof(DistributionListCriteria));
            this.handler = new GenericHandler<DistributionListCriteria>(this, LoggingProviderFactory.Construct(relationName, userInfo));
        }

        #endregion

        #region C R U D

        /// <summary>
        /// Builds a new DistributionListCriteria from the argument, passes that instance to Create
        /// and returns it rather than the argument, so callers should keep the returned object.
        /// </summary>
        public DistributionListCriteria CreateCriteria(DistributionListCriteria newCriteria)
        {
            var newCrit = new DistributionListCriteria(newCriteria);
            handler.Create(newCrit);
            return newCrit;
        }

        public void CreateCriterias(List<DistributionListCriteria> newCriterias)
        {
            // A null list is a no-op and an empty list creates nothing; otherwise each entry is
            // created one at a time through CreateCriteria.
            if (newCriterias == null) return;

            foreach (var crit in newCriterias)
            {
                CreateCriteria(crit);
            }
        }

        public void CreateCriterias(int distributionListId, List<PrivaVia.Product.F2.Common.DistributionList.CreateCriteriaArgs> list)
        {
            // The null check must come before the LINQ query, which would throw on a null source.
            if (list == null) return;
            // Each args entry becomes a criterion bound to the given distributionListId, so the
            // list id comes only from the parameter.
            CreateCriterias((from c in list
                select new DistributionListCriteria()
                {

                    CriteriaDocId = c.CriteriaDocId,
                    DistributionListId = distributionListId,
                    ExcludeSubOrganizationMailBoxes = c.ExcludeSubOrganizationMailBoxes,
                    IncludeEmployees = c.IncludeEmployees,
                    IncludeSubOrganizations = c.IncludeSubOrganizations,
                    RoleType = c.RoleType,
                }).ToList());
        }


        public void DeleteCriteria(DistributionListCriteria criteria)
        {
            // A null criterion is ignored rather than passed to the handler.
            if (criteria == null) return;
            handler.Delete(criteria);
        }

        public void DeleteCriterias(List<DistributionListCriteria> criterias)
        {
            // Unlike CreateCriterias there is no null check here, so the list must not be null.
            foreach (var criteria in criterias)
            {
                DeleteCriteria(criteria);
            }
        }

        public void DeleteCriterias(int distributionListId)
        {
            var parameters = new Dictionary<string, object>();
            parameters["@DistributionListId"] = distributionListId;
            // Removes every criterion of the list with one filtered delete, without reading the
            // criteria first.
            handler.Delete("DistributionListId = @DistributionListId", parameters);
        }


        public void UpdateCriteria(DistributionListCriteria criteria)
        {
            handler.Update(criteria);
        }

        public DistributionListCriteria Read(int criteriaId, bool useLock)
        {
            // Only Id is set on this probe object; handler.Read returns the stored criterion, and
            // useLock is passed straight through.
            DistributionListCriteria criteria = new DistributionListCriteria();
            criteria.Id = criteriaId;
            criteria = handler.Read(criteria, useLock);
            return criteria;
        }

        public DistributionListCriteria Read(int distributionListId, int criteriaDocId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "distributionListId", distributionListId },
                { "criteriaDocId", criteriaDocId }
            };
            string s = "distributionListId = @distributionListId and criteriaDocId = @criteriaDocId";
            // FirstOrDefault gives null when no criterion matches the pair, and the first row when
            // several do.
            return handler.Read(s, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Finds all the criterias for a given criteriaDocId
        /// </summary>
        /// <param name="criteriaDocId"></param>
        /// <returns></returns>
        public List<DistributionListCriteria> ReadByCriteriaDocId(int criteriaDocId)
        {
            return handler.Read("CriteriaDocId = @criteriaDocId", new Dictionary<string, object>
            {
                { "CriteriaDocId", criteriaDocId }
            });
        }

        /// <summary>
        /// Returns all criterias for the specified distributionlist.
        /// </summary>
        /// <param name="distributionListIds">The list of ids of the distribution lists the criterias belong to.</param>
        /// <returns>List of criterias for the given listIds</returns>
        public List<DistributionListCriteria> Read(List<int> distributionListIds)
        {
            // ReadFromIds takes long ids, so each int is widened; the column name makes it match
            // rows by DistributionListId, not by criterion Id.
            return handler.ReadFromIds(distributionListIds.Select(listId => (long)listId).ToList(), "DistributionListId");
        }

        /// <summary>
        /// Returns all criterias for the specified distributionlist.
        /// </summary>
        /// <param name="distributionListId">The id of the distribution list the criterias belong to.</param>
        /// <returns>List of criterias for the given listId</returns>
        public List<DistributionListCriteria> Read(int distributionListId)
        {
            var parameters = new Dictionary<string, object>();
            parameters["@DistributionListId"] = distributionListId;
            return handler.Read("DistributionListId = @DistributionListId", parameters);
        }

        /// <summary>
        /// Returns number of criteria in each distribution list
        /// </summary>
        /// <param name="distributionListIds">The ids of the distribution lists the criterias belong to.</param>
        /// <returns>The number of criteria for each given listId</returns>
        public static Dictionary<int, int> GetCriteriaCounts(List<int> distributionListIds)
        {
            // Null or empty input returns an empty dictionary without touching the database.
            if (distributionListIds == null || distributionListIds.Count == 0) return new Dictionary<int, int>();
            // The ids reach SQL Server as one XML parameter, shredded with nodes('/List/Value')
            // and read from each node's id attribute, so the query text stays the same for any
            // number of ids.
            const string query = @"
        SELECT organizationId, COUNT(*) criteriaCount
        FROM [Organization] 
        JOIN DistributionListCriteria ON DistributionListCriteria.DistributionListId = [Organization].Id
        WHERE organizationId IN (SELECT T.C.value('@id', 'Int') id FROM @listIdsAsXML.nodes('/List/Value') T(C)) GROUP BY organizationId";

            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@listIdsAsXML", Database.Utility.BuildIdListXmlParameter(distributionListIds));
            DataTable dt = dbHandler.SqlQuery(cmd).Tables[0];

            // Every requested id starts at zero so that lists without criteria still appear in the
            // result. Ids must be distinct, because ToDictionary throws on a duplicate key.
            // Example: ids [5, 7] with two criteria on list 5 only give {5: 2, 7: 0}.
            var dictionary = distributionListIds.ToDictionary(id => id, id => 0);
            foreach (DataRow row in dt.Rows)
            {
                // Both casts expect int columns; COUNT(*) returns int in SQL Server.
                var listId = (int)row["organizationId"];
                var count = (int)row["criteriaCount"];

                dictionary[listId] = count;
            }
            return dictionary;
        }

        #endregion

        #region F U N C T I O N S

        internal List<int> GetContactDocIdsFromList(int distributionListDocId, bool includeTeamMembers = false, bool usersOnly = false, bool includeExternal = true)
        {
            // The SQL text is generated on every call from the three flags, so each combination of
            // flags gives a different query shape.
            string query = GenerateGetContactsFromListSql(includeTeamMembers, usersOnly, includeExternal);
            var h = new DBHandler();
            h.Open();
            var cmdGetContactIds = h.BuildCommand(query);
            // The distributionListDocId argument is bound to @DistributionListId, which every
            // branch of the generated SQL uses.
            cmdGetContactIds.Parameters.AddWithValue("@DistributionListId", distributionListDocId);
            DataSet ds = h.SqlQuery(cmdGetContactIds, "x");

            DataTable dtContacts = ds.Tables[0];
            List<int> contactDocIds = new List<int>();
            foreach (DataRow dr in dtContacts.Rows)
                contactDocIds.Add((int)dr["contactId"]);
            return contactDocIds;
        }

        private string GenerateGetContactsFromListSql(bool includeTeamMembers, bool usersOnly, bool includeExternal)
        {
            // Reusable EXISTS filter: the user must have a Membership whose trust code has
            // category 'job' and whose endDate is later than now. It is correlated on
            // [User].StaffId, so it only works where [User] is in scope.
            const string inactiveMemberShip = @"
        EXISTS (SELECT 1
                  FROM [Membership]
                  JOIN [TrustCode] ON [TrustCode].trustCode = [Membership].trustCode
                                  AND [TrustCode].trustCategory = 'job'
                                  AND [Membership].StaffId = [User].StaffId
                                  AND [Membership].endDate > GETDATE()
               )";
            // Builds up to three UNIONed selects: users named directly by criteriaDocId; active
            // users with a current membership in an organization from
            // DistributionListEmployeeChildOrganizations, where some criterion has
            // IncludeEmployees = 1 and a roleType that matches the trust code or is null; and,
            // unless usersOnly is set, active organizations from
            // DistributionListChildOrganizations whose type is operational or a contact group, or
            // external when includeExternal is true. Example: includeTeamMembers=false with
            // usersOnly=true gives the first two selects, each restricted by the EXISTS filter.
            return $@"
-- Criteria matches user
SELECT userId ContactId
FROM DistributionListCriteria criteria, [User]
WHERE criteria.DistributionListid = @DistributionListId 
  AND [user].docActive <> 0
  AND userId = criteriaDocId{(includeTeamMembers ? "" : $@"
  AND {inactiveMemberShip}")}

UNION

-- User in org that matches
SELECT userId ContactId
FROM [User]
JOIN Membership 
  ON     [User].StaffId = Membership.StaffId
     AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate
JOIN Organization memberOrg 
  ON     memberOrg.organizationId = Membership.orgId
JOIN trustCode 
  ON trustCode.trustcode=membership.trustcode 
JOIN DistributionListCriteria criteria 
  ON criteria.DistributionListid = @DistributionListId
WHERE [user].docActive <> 0
  AND (roleType=TrustCode.TrustCode or roleType is null)
  and (TrustCategory = 'job' or TrustCategory = 'TeamMember')
  AND  criteria.IncludeEmployees = 1 
  AND memberOrg.OrganizationId IN ( 
        SELECT child.Id 
        FROM  dbo.[DistributionListEmployeeChildOrganizations](@DistributionListId) child
  {(includeTeamMembers ? "" : "WHERE "+ inactiveMemberShip)}
){(usersOnly ? "" : @"

UNION

-- Criteria matches organization
SELECT [Organization].organizationid contactId
FROM [Organization]
join organizationtype on [Organization].organizationtype=organizationtype.name and (organizationtype.IsOperational=1 or organizationtype.IsContactGroup=1 " + (includeExternal ? " or organizationtype.IsExternal=1 " : "") + @")
WHERE OrganizationId IN (
        SELECT child.Id 
        FROM  dbo.DistributionListChildOrganizations(@DistributionListId) child
      )
  AND [Organization].docActive <> 0")}";
        }

        /// <summary>
        /// If this DistributionList's criterias include an external party it returns true
        /// </summary>
        /// <returns>If this DistributionList's criterias include an external party it returns true</returns>
        public static bool ExternalPartiesInDistributionList(int distributionListId)
        {
            // TOP 1 is enough because only existence matters. A row exists when some criterion of
            // the list has ExcludeSubOrganizationMailBoxes = 0 and an active organization of an
            // external type is among the list's DistributionListChildOrganizations.
            const string sql = @"
SELECT top 1 [Organization].organizationid contactId
FROM [Organization]
JOIN [OrganizationType] on  [Organization].OrganizationType = [OrganizationType].Name and isExternal=1
JOIN DistributionListCriteria criteria 
  ON criteria.DistributionListid = @DistributionListId AND ExcludeSubOrganizationMailBoxes = 0
WHERE OrganizationId IN (
        SELECT child.Id 
        FROM  dbo.DistributionListChildOrganizations(@DistributionListId) child
      )
  AND [Organization].docActive <> 0";


            var h = new DBHandler();
            h.Open();
            var cmdGetContactIds = h.BuildCommand(sql);
            cmdGetContactIds.Parameters.AddWithValue("@DistributionListId", distributionListId);
            DataSet ds = h.SqlQuery(cmdGetContactIds, "x");

            DataTable dtContacts = ds.Tables[0];
            return dtContacts.Rows.Count > 0;
        }


        /// <summary>
        /// Updates only the name of the PartyDocument
        /// </summary>
        /// <param name="distributionListId">Id of the Organization</param>
        /// <param name="name">New Name</param>
        public void UpdateDistributionListName(int distributionListId, string name)
        {
            OrganizationAPI organizationAPI = new OrganizationAPI();
            // Looked up in the party registry with the stored user; a missing party and a party
            // that is not a distribution list both raise the same ValidationException.
            EsdhParty distributionList = EsdhPartyHandler.GetPartyFromPartyRegistry(distributionListId, null, userInfo, false, false, false);
            if (distributionList == null || !distributionList.IsDistributionList)
                throw new ValidationException("Distributionlist could not be found.");
            // A non-private list needs the DistributionListEditor privilege, or a
            // MissingPrivilegeException is thrown.
            if (!distributionList.IsPrivate && !userInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.DistributionListEditor))
                throw new MissingPrivilegeException("You are not allowed to update this distributionlist", false, true, RolePrivilege.PrivilegeTypeType.DistributionListEditor);
            // The name is set on the loaded party before its hashtable is taken, and that
            // hashtable is what OrganizationAPI.Update stores for the id.
            distributionList.Name = name;

            var orgHashTable = distributionList.GetOrganizationHashtable();
            organizationAPI.Update(distributionListId, orgHashTable);
        }

        #endregion
    }
}
