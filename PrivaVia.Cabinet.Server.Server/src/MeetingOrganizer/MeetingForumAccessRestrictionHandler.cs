/*
 * Stores and checks each meeting forum's access restriction list. A row names either a single
 * party by DocId, or, for units, access groups and teams, the access group that DocId maps to.
 * Create and Update turn the forum's AccessRestrictionParties into rows through
 * ToMeetingForumAccessRestriction, and both throw a ValidationException when the resulting list
 * would shut out the current user, as judged by IsUserInAccessRestrictionOfMeetingForum. Update
 * matches parties to stored rows by DocId, then writes kept rows, inserts new ones and deletes the
 * rest. A forum with no rows is open to everyone.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using log4net;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// A null AccessGroupId marks a single-party row matched on DocId; a set one is matched against
    /// the user's access groups.
    /// </summary>
    [Relation("MeetingForumAccessRestriction")]
    public class MeetingForumAccessRestriction
    {
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        
        public long MeetingForumId { get; set; }

        public int DocId { get; set; }

        public int? AccessGroupId { get; set; }
    }

    public class MeetingForumAccessRestrictionHandler
    {
        /// <summary>
        /// Localizes a message and fills its format arguments.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        #region User information accessor
        /// <summary>
        /// Resolved from the container on every access; nothing is cached.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get
            {
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        #endregion

        /// <summary>
        /// Built at field initialisation; every read, insert, update and delete on the restriction
        /// rows goes through it.
        /// </summary>
        GenericHandler<MeetingForumAccessRestriction> accessRestrictionHandler = new GenericHandler<MeetingForumAccessRestriction>();

        public MeetingForumAccessRestrictionHandler()
        {
        }

        /// <summary>
        /// Determines if a user is in meeting forum's potential case list.
        /// If meeting forum does not have restrictions, returns "true" by default
        /// </summary>
        /// <param name="meetingForumAccessRestrictions"> If provided doesn't make a DB query to fetch the access restrictions for the meeting forum</param>
        public bool IsUserInAccessRestrictionOfMeetingForum(long meetingForumId, int userStaffId, int userDocId, IEnumerable<MeetingForumAccessRestriction> meetingForumAccessRestrictions = null)
        {
            // Passing a list lets callers test rows that are not saved yet; null falls back to the
            // stored rows of the forum.
            if (meetingForumAccessRestrictions == null)
            {
                meetingForumAccessRestrictions = Get(meetingForumId);
            }

            // No rows means no restriction, so everyone passes.
            if (meetingForumAccessRestrictions.Count() == 0)
            {
                return true;
            }

            // Check if employee is directly in the access restriction or if he is a member of a security group that is in the access restriction
            var employeeAccessGroupIds = AccessHandler.GetAccessGroupIdsForUnitsSecurityGroupsAndTeams(userStaffId);
            var employeeIsDirectlyInRestriction = meetingForumAccessRestrictions.Where(ar => ar.AccessGroupId != null)
                                                                                .Any(ar => employeeAccessGroupIds.Contains(ar.AccessGroupId.Value));

            // Check if employee's document id is in the access restriction
            var employeeDocIaInRestriction = meetingForumAccessRestrictions.Where(ar => ar.AccessGroupId == null)
                                                                            .Any(ar => ar.DocId == userDocId);

            // Example: rows {DocId 5, no group} and {DocId 9, group 3}; a user with DocId 5, or
            // one whose groups include 3, passes, anyone else fails.
            return employeeIsDirectlyInRestriction || employeeDocIaInRestriction;
        }

        // Get
        public List<MeetingForumAccessRestriction> Get(long meetingForumId)
        {
            // The interpolated string has no holes; the id is bound through @param1.
            var sql = $"MeetingForumId = @param1";
            return accessRestrictionHandler.Read(sql, meetingForumId);
        }

        public List<MeetingForumAccessRestriction> Get(MeetingForum meetingForum)
        {
            return Get(meetingForum.Id);
        }

        // Delete
        public void Delete(MeetingForum meetingForum)
        {
            // Removes every restriction row of the forum.
            var sql = $"MeetingForumId = @param1";
            accessRestrictionHandler.Delete(sql, meetingForum.Id);
        }

        // Update
        public List<MeetingForumAccessRestriction> Update(MeetingForum meetingForum)
        {
            // Keyed by DocId, so stored rows must have distinct DocIds or ToDictionary throws;
            // matched entries are removed below, leaving only rows to delete.
            var accessRestrictionsFromDB = Get(meetingForum.Id).ToDictionary(party => party.DocId);
            // Snapshot kept apart from the shrinking dictionary to tell "already matched" from
            // "never stored".
            var accessRestrictionsFromDBDocIds = new HashSet<int>(accessRestrictionsFromDB.Keys);

            // The eSDH parties in the meetingForum that are already present in the DB are put in 'existingAccessRestrictions'.
            // The eSDH parties that are not present in the DB are put into 'newAccessRestrictions'.
            var existingAccessRestrictions = new List<MeetingForumAccessRestriction>();
            var newAccessRestrictions = new List<EsdhParty>();            
            foreach (var accessRestrictingParty in meetingForum.AccessRestrictionParties)
            {
                // Parties without a DocId are skipped, as ToMeetingForumAccessRestriction does.
                if (!accessRestrictingParty.DocId.HasValue)
                    continue;
                MeetingForumAccessRestriction existingAccessRestriction;
                // A matched stored row is kept as is and taken out of the dictionary so it is not
                // deleted.
                if (accessRestrictionsFromDB.TryGetValue(accessRestrictingParty.DocId.Value, out existingAccessRestriction))
                {
                    existingAccessRestrictions.Add(existingAccessRestriction);
                    accessRestrictionsFromDB.Remove(accessRestrictingParty.DocId.Value);
                }
                else if (!accessRestrictionsFromDBDocIds.Contains(accessRestrictingParty.DocId.Value))
                {
                    newAccessRestrictions.Add(accessRestrictingParty);
                    accessRestrictionsFromDB.Remove(accessRestrictingParty.DocId.Value);
                }

            }

            // The check is skipped here because it runs below on the merged list, which includes
            // the kept rows.
            var newAccessRestrictionsAsMeetingForumAccessRestrictions = ToMeetingForumAccessRestriction(meetingForum.Id, newAccessRestrictions, false);
            // The class defines no equality, so Union compares references and acts as a plain
            // concatenation.
            var mergedAccessRestrictions = existingAccessRestrictions.Union(newAccessRestrictionsAsMeetingForumAccessRestrictions).ToList();
            // Checked before any write, so a refusal leaves the stored rows unchanged.
            var isUserInvited = IsUserInAccessRestrictionOfMeetingForum(meetingForum.Id, CurrentUserInfo.StaffId, CurrentUserInformation.CurrentUserId, mergedAccessRestrictions);
            if (!isUserInvited)
            {
                throw new ValidationException(_("The action cannot be performed. The access restriction on the meeting forum would exclude you from accessing it."));
            }

            // Update and delete
            if (existingAccessRestrictions.Count > 0)
            {
                // Kept rows are written back one by one through the generic handler.
                Update(existingAccessRestrictions);
            }
            if (newAccessRestrictions.Count > 0)
            {
                Create(newAccessRestrictionsAsMeetingForumAccessRestrictions);
            }

            // Whatever is left matches no party and is deleted.
            if (accessRestrictionsFromDB.Values.Count > 0)
            {
                Delete(accessRestrictionsFromDB.Values);
            }

            return mergedAccessRestrictions;
        }

        // Create
        public List<MeetingForumAccessRestriction> Create(MeetingForum meetingForum)
        {
            // true makes the conversion refuse a list that excludes the current user.
            var meetingForumAccessRestrictions = ToMeetingForumAccessRestriction(meetingForum.Id, meetingForum.AccessRestrictionParties, true);
            Create(meetingForumAccessRestrictions);
            return meetingForumAccessRestrictions;
        }

        /// <summary>
        /// Skips parties without DocId, keeps only the first party per DocId, and maps employees to
        /// DocId rows and units, access groups and teams to group rows.
        /// </summary>
        private List<MeetingForumAccessRestriction> ToMeetingForumAccessRestriction(long meetingForumId, List<EsdhParty> accessRestrictingParties, 
            bool checkForCreatingInaccessibleMeetingForum)
        {
            // Divide docIds into employee docIdsVs organization AND access group and team docIds
            var employeeDocIds = new List<int>();
            var unitsAccessGroupsTeamsDocIds = new List<int>();
            var processedDocumentIds = new HashSet<int>();
            // A null list yields no rows, which the check treats as unrestricted.
            if (accessRestrictingParties != null)
            {
                foreach (var restriction in accessRestrictingParties)
                {
                    if (!restriction.DocId.HasValue)
                        continue;
                    if (processedDocumentIds.Contains(restriction.DocId.Value)) // avoid dupe entries
                        continue;

                    processedDocumentIds.Add(restriction.DocId.Value);

                    // Any of the three flags sends the party to the group lookup.
                    if (restriction.IsOrganization || restriction.IsAccessGroup || restriction.IsTeam)
                    {
                        unitsAccessGroupsTeamsDocIds.Add(restriction.DocId.Value);
                    }
                    else
                    {
                        employeeDocIds.Add(restriction.DocId.Value);
                    }
                }
            }

            // Map to meetingforum access restriction
            var meetingForumAccessRestrictions = new List<MeetingForumAccessRestriction>();
            meetingForumAccessRestrictions.AddRange(employeeDocIds.Select(docId => new MeetingForumAccessRestriction()
            {
                MeetingForumId = meetingForumId,
                DocId = docId
            }));
            // Each returned pair gives DocId as Key and AccessGroupId as Value; DocIds absent from
            // the lookup result produce no row.
            meetingForumAccessRestrictions.AddRange(AccessHandler.GetAccessGroupIdsFromDocIds(unitsAccessGroupsTeamsDocIds).Select(docIdAndAccessGroupIdPair => new MeetingForumAccessRestriction()
            {
                MeetingForumId = meetingForumId,
                DocId = docIdAndAccessGroupIdPair.Key,
                AccessGroupId = docIdAndAccessGroupIdPair.Value
            }));

            // Check if user is in the restrictions
            // Else no sense of creating the meeting forum with the restriction as the creator will 
            // not have access at all to do anything to the meeting forum
            if (checkForCreatingInaccessibleMeetingForum)
            {
                // Uses the built list directly, so no stored rows are read.
                var isUserInvited = IsUserInAccessRestrictionOfMeetingForum(meetingForumId, CurrentUserInfo.StaffId, CurrentUserInformation.CurrentUserId, meetingForumAccessRestrictions);
                if (!isUserInvited)
                {
                    throw new ValidationException(_("The action cannot be performed. The access restriction on the meeting forum would exclude you from accessing it."));
                }
            }

            return meetingForumAccessRestrictions;
        }

        // CRUD utility
        private void Update(List<MeetingForumAccessRestriction> meetingForumAccessRestrictions)
        {
            // One generic handler call per row.
            foreach (var meetingForumAccessRestriction in meetingForumAccessRestrictions)
            {
                accessRestrictionHandler.Update(meetingForumAccessRestriction);
            }
        }

        /// <summary>
        /// One insert per row, in list order.
        /// </summary>
        private void Create(List<MeetingForumAccessRestriction> meetingForumAccessRestrictions)
        {
            foreach (var meetingForumAccessRestriction in meetingForumAccessRestrictions)
            {
                accessRestrictionHandler.Create(meetingForumAccessRestriction);
            }
        }

        /// <summary>
        /// Deletes each row individually by the row object.
        /// </summary>
        private void Delete(IEnumerable<MeetingForumAccessRestriction> meetingForumAccessRestrictions)
        {
            foreach (var meetingForumAccessRestriction in meetingForumAccessRestrictions)
            {
                accessRestrictionHandler.Delete(meetingForumAccessRestriction);
            }
        }
    }
}
