/*
 * Manages distribution lists: organizations flagged as lists, whose members are criteria rows
 * pointing at other parties. Public "New" methods map newer argument objects onto the older ones
 * and delegate to them, with DistributionListFactory shaping the results. Writes validate first
 * (name unique within the same privacy scope, criteria ids, privileges), then store the
 * organization through EsdhOrganization and the criteria through DistributionListHandler, which is
 * bound to the user captured at construction. Creating a list named like a deactivated one turns
 * into reactivation, confirmed through an MD5 round trip. Expansion resolves nested lists
 * recursively while excluding doc ids already collected on the way down.
 */
using PrivaVia;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.Comparison;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DistributionList;
using PrivaVia.Product.F2.Common.DistributionList.Args;
using PrivaVia.Product.F2.Common.DistributionList.DTOs;
using PrivaVia.Product.F2.Common.DistributionList.Helpers;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;

using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.DistributionList
{
    public class DistributionListService : IDistributionListService
    {
        /// <summary>
        /// Localizing formatter used for most user-facing messages; arguments after the text fill
        /// its {0} placeholders.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        private readonly ILog Logger = LogManager.GetLogger(typeof(DistributionListService));
        /// <summary>
        /// Reads and writes the criteria rows and contact ids of lists. It is built once from the
        /// user resolved in the constructor, so it keeps that user even though CurrentUser below is
        /// read again on every access.
        /// </summary>
        private DistributionListHandler DistributionListHandler;
        private readonly MembershipEsdhApi MembershipEsdh;
        protected readonly ICurrentUserInformation CurrentUserInformation;
        /// <summary>
        /// Expression-bodied, so each access reads CurrentUserInfo again from the context resolved
        /// in the constructor.
        /// </summary>
        private EsdhUserInfo CurrentUser => this.CurrentUserInformation.CurrentUserInfo;

        public DistributionListService()
        {
            // Must run first: the next two lines read CurrentUser, which dereferences
            // CurrentUserInformation and would throw a NullReferenceException if it were still
            // unset.
            this.CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            this.DistributionListHandler = new DistributionListHandler(this.CurrentUser);
            this.MembershipEsdh = new MembershipEsdhApi(this.CurrentUser);
        }

        /// <summary>
        /// Builds every visible list with its criteria from a fixed number of bulk reads (lists,
        /// dates, criteria, parties) rather than per-list queries, then joins them in memory.
        /// Criteria whose target party is not returned by the party read are dropped. Example:
        /// lists 10 and 11 with criteria 10→5, 10→6 and 11→6; if party 6 is deactivated and
        /// IncludeDeactivatedParties is false, list 10 gets one info for party 5 and list 11 gets
        /// none.
        /// </summary>
        public DistributionListsDTONew GetAllDistributionLists(GetAllDistributionListsArgs args)
        {
            var distributionLists = EsdhPartyHandler.GetDistributionLists(this.CurrentUser, args.IncludeDeactivatedParties);

            // No lists: return an empty DTO and skip all remaining reads.
            if (distributionLists.Count == 0)
            {
                return new DistributionListsDTONew();
            }
            else
            {
                List<int> distributionListIds = distributionLists.Select(distriutionList => distriutionList.DocId.Value).ToList();

                // Indexed by list doc id further down; each id in distributionListIds must have an
                // entry, or the lookup in the Dates assignment throws KeyNotFoundException.
                var dates = EsdhOrganization.GetDates(distributionListIds);

                var criterias = this.DistributionListHandler.Read(distributionListIds);

                // Criteria keyed by owning list, so each list's criteria are found with one
                // dictionary lookup inside the loop.
                var criteriaGroupedByDistributionListDocId = criterias.GroupBy(distributionListCriterion => distributionListCriterion.DistributionListId).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());

                var distributionListDocIdsWithCriteria = criteriaGroupedByDistributionListDocId.Keys.ToHashSet();

                // One read for all distinct target doc ids across all lists, so a party shared by
                // several lists is fetched once. The active filter follows
                // IncludeDeactivatedParties, as the list read above does.
                var everyPartyOnEveryDistrubtionList = EsdhPartyHandler.GetParties(
                    criterias
                        .Select(criterion => criterion.CriteriaDocId)
                        .Distinct()
                     .ToList()
                     , this.CurrentUser
                     , ResultObjectType.ExternalParties | ResultObjectType.TopOrganization
                     , args.IncludeDeactivatedParties ? ActiveFilterType.All : ActiveFilterType.Active);

                // Grouped rather than keyed one-to-one: if the read yields several parties with
                // the same doc id, each becomes its own info in the SelectMany below.
                var everyPartyOnEveryDistributionListGroupedByDocId = everyPartyOnEveryDistrubtionList.GroupBy(party => party.DocId.Value)
                                                                                .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
                var everyPartyOnEveryDistributionListDictionaryKeys = everyPartyOnEveryDistributionListGroupedByDocId.Keys.ToHashSet();

                var distributionListDTOs = new List<DistributionListDTONew>();

                foreach (var distributionList in distributionLists)
                {

                    List<DistributionListCriteriaInfo> infos;

                    // Lists without any criteria rows get an empty info list rather than being
                    // skipped.
                    if (criteriaGroupedByDistributionListDocId.ContainsKey(distributionList.DocId.Value))
                    {
                        // Criteria pointing at a doc id missing from the party read are filtered
                        // out first, because the grouped lookup would otherwise throw; each
                        // remaining criterion carries its include and exclude flags into the info.
                        infos = criteriaGroupedByDistributionListDocId[distributionList.DocId.Value].Where(
                            criterion => everyPartyOnEveryDistributionListDictionaryKeys.Contains(criterion.CriteriaDocId))
                            .SelectMany(criterion => everyPartyOnEveryDistributionListGroupedByDocId[criterion.CriteriaDocId]
                                .Select(party => new Product.F2.Common.DistributionListCriteriaInfo(party, criterion.IncludeSubOrganizations, criterion.IncludeEmployees, criterion.ExcludeSubOrganizationMailBoxes)))
                            .ToList();
                    }
                    else
                    {
                        infos = new List<DistributionListCriteriaInfo>();
                    }

                    // Party is set here from the list read; GetDistributionListCriteriaInfos
                    // leaves it unset and its callers fill it in.
                    var dto = new DistributionListCriteriaInfosDTO
                    {
                        Infos = infos,
                        DistributionListDTO = new DistributionListDTO
                        {
                            AdditionalInfo = new AdditionalDistributionListInfoDTO
                            {
                                Dates = dates[distributionList.DocId.Value]
                            },
                            Party = distributionList
                        }
                    };

                    // The factory turns the criteria-info DTO into the newer DTO shape for this
                    // list doc id.
                    var distributionListDTO = DistributionListFactory.CreateDistributionList(dto, (int)distributionList.DocId);
                    distributionListDTOs.Add(distributionListDTO);
                }

                return new DistributionListsDTONew { DistributionLists = distributionListDTOs };
            }
        }

        /// <summary>
        /// Gets a distribution list
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public DistributionListDTONew GetDistributionListNew(GetDistributionListArgsNew args)
        {

            // Maps onto the older argument type; IsPrivate is not mapped and keeps its default.
            var oldStyleArgs = new GetDistributionListCriteriaInfosArgs
            {
                DistributionListDocId = args.DocId,
                IncludeDeactivatedParties = args.IncludeDeactivatedParties
            };

            // Read first so that a missing list ends in a logged MissingResourceException before
            // the criteria read runs.
            var distributionList = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DocId, CurrentUser, true);
            if (distributionList == null)
            {
                Logger.Error($"Could not find distribution list with DocId: {args.DocId}");
                throw new PrivaVia.ErrorHandling.MissingResourceException(_("Could not find distribution list."), typeof(EsdhParty));
            }

            // Validates the doc id again and reads criteria and dates; its DTO carries no Party,
            // so the next line supplies one from the party read above.
            var distributionListCriteriaDTO = GetDistributionListCriteriaInfos(oldStyleArgs);
            distributionListCriteriaDTO.DistributionListDTO.Party = new DistributionListInfo(distributionList);

            var distributionListDTO = DistributionListFactory.CreateDistributionList(distributionListCriteriaDTO, args.DocId);

            return distributionListDTO;
        }

        public CreateDistributionListDTO CreateAndReturnDistributionListNew(CreateDistributionListArgsNew args)
        {
            // All validation, the reactivation branch for a same-named deactivated list and the
            // privilege check in CreateDistributionList apply to this path as well.
            return CreateDistributionList(DistributionListFactory.CreateOldCreateArgs(args));
        }

        public void CreateDistributionListNew(CreateDistributionListArgsNew args)
        {
            // Same as CreateAndReturnDistributionListNew, with the result discarded.
            this.CreateAndReturnDistributionListNew(args);
        }

        public void UpdateDistributionListNew(UpdateDistributionListArgsNew args)
        {
            // Which properties the factory leaves null decides what UpdateDistributionList
            // changes, since null properties are left untouched there.
            var oldArgs = DistributionListFactory.CreateOldUpdateArgs(args);
            this.UpdateDistributionList(oldArgs);
        }

        public void DeleteOrDeactivateDistributionList(DeleteOrDeactivateDistributionListArgs args)
        {
            // Only the doc id is mapped, so DeactivateOnly keeps its default of false and the
            // criteria are removed whenever the organization ends up deleted or deactivated.
            var oldArgs = new DeleteDistributionListArgs()
            {
                DistributionListDocId = args.DocId
            };

            // Goes through the public overload, so skipPrivilegeCheck is false.
            this.DeleteDistributionList(oldArgs);
        }

        public DistributionListShowContentsDTO ExpandDistributionListNew(ExpandDistributionListNewArgs args)
        {
            // Uses the overload defaults: all party kinds, team members and external parties
            // included, no authority limit, nested lists expanded.
            var parties = this.ExpandDistributionList(distributionListDocId: args.DocId);
            DistributionListShowContentsDTO ret = DistributionListFactory.CreateShowContents(parties);
            return ret;
        }

        /// <summary>Create a distributionlist</summary>
        /// <param name="args">Parameters</param>
        public CreateDistributionListDTO CreateDistributionList(CreateDistributionListArgs args)
        {
            // Validation either throws, returns None for a fresh list, or returns ReactivateList
            // with the doc id of a deactivated list of the same name and privacy, whose criteria
            // are then replaced by args.Criterias.
            Condition.Requires(args, nameof(args)).IsNotNull();
            var validationResult = this.ValidateOnCreateDistributionList(args);
            switch (validationResult.Action)
            {
                case CreateDistributionListValidationActions.None:
                    return this.CreateDistributionListCore(args);
                case CreateDistributionListValidationActions.ReactivateList:
                    return this.ReactivateDistributionListCore(validationResult.DistributionListDocId.Value, criteria: args.Criterias);
                default:
                    // Not reachable with the two current enum members; it guards any further
                    // member that has no case here.
                    throw new InvalidOperationException($"Encountered unknown {nameof(CreateDistributionListValidationActions)} value: {validationResult}");
            }
        }

        private CreateDistributionListDTO CreateDistributionListCore(CreateDistributionListArgs args)
        {
            // Private lists go under the user's private external organization, shared ones
            // directly under the user's authority; the title only feeds the error message below.
            int parentDocId = this.GetParentOrganizationIdAndTitle(args.IsPrivate, out string titleOfDistributionList);

            // The organization is created first because the criteria rows need its doc id. The
            // single DateTime.Now value is passed into the lambda, so the creation and edit dates
            // share one timestamp.
            var distributionListOrganization = EsdhOrganization.Create(
                parentDocId,
                new EsdhParty
                {
                    Name = args.Name,
                    SynchronizationKey = args.SynchronizationKey,
                    IsDistributionList = true,
                    OrganizationType = OrganizationTypeHandler.GetDistributionListTypeName()
                },
                this.CurrentUser,
                extraColumns: DateTime.Now.Apply(now => new System.Collections.Hashtable { { "docCreatedDate", now }, { "docEditedDate", now } }));

            // A null result means nothing was created; throwing here stops criteria rows from
            // being written for a doc id that does not exist.
            if (distributionListOrganization == null) throw new System.ApplicationException(_("Could not create distributionlist under organization - {0}.\nContact your system Administrator", titleOfDistributionList));
            this.DistributionListHandler.CreateCriterias(distributionListOrganization.DocId.Value, args.Criterias);

            var dto = new CreateDistributionListDTO();
            // Read again after the writes so the returned party reflects the stored organization.
            dto.DistributionList = EsdhPartyHandler.GetOrganizationAsEsdhParty(distributionListOrganization.DocId.Value, this.CurrentUser);

            return dto;
        }

        /// <summary>
        /// Outcome of create-time validation. DistributionListDocId is set only when a same-named
        /// list was found, and it is read with .Value only on the ReactivateList path, which arises
        /// only from such a match.
        /// </summary>
        private readonly struct CreateDistributionListValidationResult
        {
            public CreateDistributionListValidationActions Action { get; }

            public int? DistributionListDocId { get; }

            public CreateDistributionListValidationResult(CreateDistributionListValidationActions action, int? distributionListDocId)
            {
                this.Action = action;
                this.DistributionListDocId = distributionListDocId;
            }
        }

        /// <summary>
        /// None creates a new list; ReactivateList reuses a deactivated list with the same name.
        /// </summary>
        private enum CreateDistributionListValidationActions
        {
            None,
            ReactivateList
        }

        private CreateDistributionListValidationResult ValidateOnCreateDistributionList(CreateDistributionListArgs args)
        {
            // Runs first and may throw: a plain validation error for a clash with an active list,
            // or a UserInteractionException asking the client to confirm reactivation.
            // args.IsPrivate is a bool here, so the uniqueness check is never skipped on create.
            var (action, distributionListDocId) = this.ValidateNameOnCreate(args.Name, null, args.IsPrivate, args.AffirmationString, args.CreateDespiteInactiveDLWithSameName);
            // Null criteria skip the check. Validation uses the requested privacy, so a shared
            // list cannot receive private parties; no list doc id exists yet, so no self-reference
            // check applies.
            if (args.Criterias != null) this.ValidateCriteriaDocIds(null, args.Criterias.Select(c => c.CriteriaDocId).ToList(), args.IsPrivate);

            // Private lists need no privilege; shared lists require DistributionListEditor. This
            // runs after the name and criteria checks, so their errors are reported first.
            if (!args.IsPrivate && !this.CurrentUser.HasUserPrivilege(PrivilegeTypeType.DistributionListEditor))
                throw new MissingPrivilegeException(_("You do not have rights to create non private distribution lists."), PrivilegeTypeType.DistributionListEditor);

            return new CreateDistributionListValidationResult(action, distributionListDocId);
        }

        public void AddDistributionListCriterias(AddDistributionListCriteriasArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Loads the list, private and deactivated ones included, and fails unless it is a
            // distribution list; its privacy decides whether private parties may be added.
            var existingDL = this.ValidateDistributionListDocId(args.DistributionListDocId);
            // Only the newly requested ids are checked: self-reference, repeats within the
            // request, privacy, existence and party type.
            if (args.Items != null) this.ValidateCriteriaDocIds(args.DistributionListDocId, args.Items.Select(item => item.DocId).ToList(), existingDL.IsPrivate);

            // TrustCode from the request is stored as the criterion's RoleType.
            var criterias = args.Items.Select(memberArgs => new DistributionListCriteria
            {
                DistributionListId = args.DistributionListDocId,
                CriteriaDocId = memberArgs.DocId,
                IncludeEmployees = memberArgs.IncludeEmployees,
                IncludeSubOrganizations = memberArgs.IncludeSubOrganizations,
                ExcludeSubOrganizationMailBoxes = memberArgs.ExcludeSubOrganizationMailBoxes,
                RoleType = memberArgs.TrustCode
            }).ToList();

            this.DistributionListHandler.CreateCriterias(criterias);
            // Criteria live in separate rows, so the list's edit date is bumped explicitly after
            // they are written.
            this.TouchDistributionList(existingDL);
        }

        /// <summary>
        /// Method that empty a distribution list from its criterias
        /// </summary>
        /// <param name="args"></param>
        public void ClearDistributionList(ClearDistributionListArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Validates the list before any rows are removed; only the criteria are deleted, while
            // the list organization stays and its edit date is bumped.
            var dl = this.ValidateDistributionListDocId(args.DistributionListDocId);

            this.DistributionListHandler.DeleteCriterias(args.DistributionListDocId);
            this.TouchDistributionList(dl);
        }

        /// <summary>
        /// Method that takes a party as distribution list and touches the edit date on the distribution list
        /// </summary>
        /// <param name="dl"></param>
        public void TouchDistributionList(EsdhParty dl)
        {
            // Only docEditedDate is passed in the extra-columns table; the party object is handed
            // to Update as it was read.
            var updateOptions = new System.Collections.Hashtable() { { "docEditedDate", DateTime.Now } };
            EsdhOrganization.Update(dl, this.CurrentUser, false, null, updateOptions);
        }

        public DistributionListWithSyncKeyIdsDTO GetDistributionListWithSyncKeyIds()
        {
            var ret = new DistributionListWithSyncKeyIdsDTO();
            // Selects organizations of the organization type flagged isContactGroup whose
            // synchronization key is neither NULL nor a single space. The subquery compared with =
            // fails at execution if more than one type carries the flag. No active column is
            // filtered, so deactivated lists are included too.
            var query = @"
select organizationId 
from Organization 
where organizationType = (select name from OrganizationType where isContactGroup = 1) 
and synchronizationKey is not null and synchronizationKey <> ' ' 
";
            var dbHandler = new PrivaVia.Database.DBHandler();
            var dbCommand = dbHandler.BuildCommand(query);
            var result = dbHandler.SqlQuery(dbCommand).Tables[0];

            var ids = new List<int>();
            foreach (System.Data.DataRow row in result.Rows)
            {
                // The direct cast requires organizationId to come back as a 32-bit integer; any
                // other column type throws InvalidCastException.
                ids.Add((int)row["organizationId"]);
            }
            ret.DistributionListIds = ids;
            return ret;
        }

        /// <summary>
        /// Method that returns a distributionlist with party 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public DistributionListCriteriaInfosDTO GetDistributionListCriteriaInfos(GetDistributionListCriteriaInfosArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Throws unless the doc id is a distribution list; args.IsPrivate only changes which
            // message is used when no party is found.
            this.ValidateDistributionListDocId(args.DistributionListDocId, args.IsPrivate);
            var criterias = this.DistributionListHandler.Read(args.DistributionListDocId);

            var parties = new Dictionary<int, EsdhParty>();
            // Skips the party read when the list has no criteria.
            if (criterias.Any())
            {
                var partyDocIds = criterias.Select(c => c.CriteriaDocId).ToList();
                // Keyed by doc id, so a doc id returned more than once keeps the last party.
                // Deactivated parties are included only when IncludeDeactivatedParties is set.
                foreach (var p in EsdhPartyHandler.GetParties(partyDocIds, this.CurrentUser, ResultObjectType.ExternalParties | ResultObjectType.TopOrganization, args.IncludeDeactivatedParties ? ActiveFilterType.All : ActiveFilterType.Active))
                    parties[p.DocId.Value] = p;
            }

            // Criteria whose party was not returned are dropped; Distinct removes repeats
            // according to DistributionListCriteriaInfo's equality.
            var infos = criterias.Where(criterion => parties.ContainsKey(criterion.CriteriaDocId)).Select(
                            criteria => new Product.F2.Common.DistributionListCriteriaInfo(parties[criteria.CriteriaDocId], criteria.IncludeSubOrganizations, criteria.IncludeEmployees, criteria.ExcludeSubOrganizationMailBoxes)).Distinct()
                            .ToList();

            var docIds = new List<int> { args.DistributionListDocId };
            var dates = EsdhOrganization.GetDates(docIds);
            // Only the dates are filled; Party is left unset for callers such as
            // GetDistributionListNew to supply.
            var distributionListDTO = new DistributionListDTO
            {
                AdditionalInfo = new AdditionalDistributionListInfoDTO
                {
                    Dates = dates[args.DistributionListDocId]
                }
            };

            var distributionListCriteriaInfos = new DistributionListCriteriaInfosDTO
            {
                Infos = infos,
                DistributionListDTO = distributionListDTO
            };


            return distributionListCriteriaInfos;
        }

        /// <summary>
        /// Method that writes to the database.
        /// Given a docId that is marked as a distribution list. Updates properties + creates, edits, deletes criterias 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public UpdateDistributionListDTO UpdateDistributionList(UpdateDistributionListArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            // Null properties on args mean "leave unchanged"; the organization is written at most
            // once, at the end, and only if some property was touched.
            var distributionList = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DistributionListDocId, CurrentUser);
            ValidateIsDistributionList(distributionList);

            var isDistributionListUpdated = false;
            // The name check runs only when the name actually changes, so sending the current name
            // again causes neither a uniqueness check nor a write.
            if (args.Name != null && args.Name != distributionList.Name)
            {
                this.ValidateNameOnUpdate(args.Name, args.DistributionListDocId, args.IsPrivate);
                distributionList.Name = args.Name;
                isDistributionListUpdated = true;
            }

            if (args.IsPrivate.HasValue)
            {
                // Turning a private list into a shared one needs DistributionListEditor. When no
                // new criteria are sent, the stored criteria are validated again as for a shared
                // list, so a list holding private parties cannot become shared; new criteria are
                // checked further down instead.
                if (!args.IsPrivate.Value && distributionList.IsPrivate)
                {
                    if (!this.CurrentUser.HasUserPrivilege(PrivilegeTypeType.DistributionListEditor))
                        throw new MissingPrivilegeException(_("You do not have rights to create non private distribution lists."), PrivilegeTypeType.DistributionListEditor);
                    if (args.Criterias == null)
                        this.ValidateCriteriaDocIds(args.DistributionListDocId, this.DistributionListHandler.Read(args.DistributionListDocId).Select(c => c.CriteriaDocId).ToList(), false);
                }
                // Applied before the criteria check below, so sent criteria are validated against
                // the new privacy. Sending the unchanged value still counts as an update.
                distributionList.IsPrivate = args.IsPrivate.Value;
                isDistributionListUpdated = true;
            }

            if (args.SynchronizationKey != null)
            {
                distributionList.SynchronizationKey = args.SynchronizationKey;
                isDistributionListUpdated = true;
            }

            // update all
            if (args.Criterias != null)
            {
                // Replaces all criteria: validate, delete, recreate. An empty, non-null list
                // passes validation and leaves the list with no criteria.
                this.ValidateCriteriaDocIds(args.DistributionListDocId, args.Criterias.Select(c => c.CriteriaDocId).ToList(), distributionList.IsPrivate);
                this.DistributionListHandler.DeleteCriterias(args.DistributionListDocId);
                this.DistributionListHandler.CreateCriterias(args.DistributionListDocId, args.Criterias);
                isDistributionListUpdated = true;
            }

            // One write for every property change; a criteria replacement also triggers it.
            if (isDistributionListUpdated)
                EsdhOrganization.Update(distributionList, this.CurrentUser);

            var dto = new UpdateDistributionListDTO();
            // Read again so the DTO reflects what was stored.
            dto.DistributionList = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DistributionListDocId, this.CurrentUser);

            return dto;
        }

        public void UpdateDistributionListName(UpdateDistributionListNameArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.Name, "Name").IsNotNullOrWhiteSpace();

            var existingDL = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DistributionListDocId, CurrentUser);
            ValidateIsDistributionList(existingDL);

            // No uniqueness check runs here, and the title is written through
            // DistributionListHandler rather than EsdhOrganization.Update; an unchanged name
            // causes no write.
            if(args.Name != existingDL.Name)
                this.DistributionListHandler.UpdateDistributionListName(args.DistributionListDocId, args.Name); //Update title
        }

        private CreateDistributionListDTO ReactivateDistributionListCore(int distributionListDocId, List<CreateCriteriaArgs> criteria)
        {
            var reactivateArgs = new ReactivateDistributionListArgs()
            {
                DistributionListDocId = distributionListDocId
            };
            // Throws before the criteria are touched if reactivation fails, so a failed call
            // leaves the old criteria in place; an already active list counts as success.
            var result = this.ReactivateDistributionList(reactivateArgs);
            if (!result.Success) throw new ApplicationException(_("Failed to reactivate the deactivated distribution list."));
            // The old criteria of the reactivated list are replaced by those sent with the create
            // request.
            this.DistributionListHandler.DeleteCriterias(distributionListDocId);
            this.DistributionListHandler.CreateCriterias(distributionListDocId, criteria);

            var dto = new CreateDistributionListDTO();
            // This is the party object read before the reactivation call in
            // ReactivateDistributionList.
            dto.DistributionList = result.DistributionList;
            return dto;
        }

        public ReactivateDistributionListResult ReactivateDistributionList(ReactivateDistributionListArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var organization = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DistributionListDocId, this.CurrentUser);
            ValidateIsDistributionList(organization);

            var result = new ReactivateDistributionListResult { DistributionList = organization };
            // Already active: report success with ListWasAlreadyActive set and write nothing.
            if (organization.PartyActive)
            {
                result.Success = true;
                result.ListWasAlreadyActive = true;
            }
            else
                result.Success = EsdhOrganization.UnDeleteOrReactivate(organization, false, CurrentUser).Success;
            return result;
        }

        public DeleteDistributionListResult DeleteDistributionList(DeleteDistributionListArgs args)
        {
            return DeleteDistributionList(args, skipPrivilegeCheck: false);
        }

        internal DeleteDistributionListResult DeleteDistributionList(DeleteDistributionListArgs args, bool skipPrivilegeCheck = false)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            var organization = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.DistributionListDocId, this.CurrentUser);
            ValidateIsDistributionList(organization);
            // Parents are read before the delete so they can still be resolved and returned to the
            // caller.
            var parents = EsdhPartyHandler.GetParentParties(organization, CurrentUser);

            bool userHasDeletePrivileges = skipPrivilegeCheck
                || !organization.IsPrivate
                && CurrentUser.HasUserPrivilege(PrivilegeTypeType.DistributionListEditor);

            // Skipped, Deactivated and Deleted stand in the same order as NotDeleted, Deactivated and Deleted.
            var result = (DeleteResult)EsdhOrganization.DeleteOrDeactivate(organization, CurrentUser, args.DeactivateOnly).ResultCode;
            switch (result)
            {
                case DeleteResult.Deleted:
                case DeleteResult.Deactivated:
                    // Criteria are removed only when full deletion was requested and the
                    // organization was deleted or deactivated; a deactivate-only request keeps
                    // them. Example: DeactivateOnly false with a Deactivated result still deletes
                    // the criteria, while any other result leaves everything in place.
                    if (!args.DeactivateOnly)
                        this.DistributionListHandler.DeleteCriterias(organization.DocId.Value);
                    break;
            }

            return new DeleteDistributionListResult
            {
                DeleteResult = result,
                Parents = parents
            };
        }

        public DeactivateAllWithASynchronizationKeyDTO DeactivateAllWithASynchronizationKey()
        {
            // Every list the query returns is processed, including deactivated ones, since the
            // query does not filter on activity.
            var activeLists = GetDistributionListWithSyncKeyIds();
            var dto = new DeactivateAllWithASynchronizationKeyDTO()
            {
                SucceededIds = new List<int>(),
                FailedIds = new List<int>()
            };
            foreach (var id in activeLists.DistributionListIds)
            {
                // Deactivate-only, so the criteria of each list are kept.
                var args = new DeleteDistributionListArgs()
                {
                    DistributionListDocId = id,
                    DeactivateOnly = true
                };
                var result = DeleteDistributionList(args);
                // Any result other than Deactivated, Deleted included, is recorded as a failure.
                // An exception from a single list propagates and ends the loop.
                if (result.DeleteResult == DeleteResult.Deactivated)
                    dto.SucceededIds.Add(id);
                else
                    dto.FailedIds.Add(id);
            }
            return dto;
        }

        public EsdhParty GetDistributionListFromSyncKey(string syncKey)
        {
            var ret = EsdhPartyHandler.GetPartyFromSynchronizationKey(syncKey, this.CurrentUser);
            // Returns null when no party has the key; a party that is found but is not a
            // distribution list throws.
            if (ret != null)
            {
                if (!ret.IsDistributionList)
                    throw new ValidationException(_("Party with docId {0} found by looking up with synchronization key {1} is unexpectedly not a distribution list", ret.DocId.HasValue ? ret.DocId.Value.ToString() : "NULL", syncKey));
            }

            return ret;
        }

        /// <summary>
        /// Method that removes a deleted party (as results of MS provisioning for instance), from all distribution lists.
        /// Will also delete/deactivate lists that only has that selected party a criteria 
        /// </summary>
        /// <param name="args"></param>
        public HandleDeletedPartyDTO HandleDeletedParty(HandleDeletedPartyArgs args)
        {
            // Removes every criterion pointing at the deleted party, then deletes lists left
            // without criteria. Example: party 7 is a criterion of list 10 (together with party 8)
            // and of list 11 (alone); both lose 7, list 11 has no criteria left and is deleted,
            // and list 10 remains.
            Condition.Requires(args, nameof(args)).IsNotNull();
            var dto = new HandleDeletedPartyDTO()
            {
                DeletedOrDeactivatedList = new List<DeleteDistributionListResult>()
            };
            // First retrieve which dls that has this deleted party has a criteria in
            var criterias = this.DistributionListHandler.ReadByCriteriaDocId(args.PartyDocId);

            if (criterias.Count > 0)
            {
                // Remove all criterias ON deleted party
                var strippedDistributionListIds = criterias.Select(c => c.DistributionListId).Distinct().ToList();
                // The affected list ids were collected before this delete, since the rows that
                // name them are gone afterwards.
                this.DistributionListHandler.DeleteCriterias(criterias);

                // Check remaining party bindings in all involved distribution lists
                var distributionListsWithNoRemainingCriterias =
                    DistributionListHandler.GetCriteriaCounts(strippedDistributionListIds).Where(kv => kv.Value == 0).Select(kv => kv.Key).ToList();
                // A list is deleted only if GetCriteriaCounts reports zero for it.
                // skipPrivilegeCheck is passed as true and DeactivateOnly stays false; each
                // result, whatever its outcome, is added to the DTO.
                foreach (var docId in distributionListsWithNoRemainingCriterias)
                {
                    dto.DeletedOrDeactivatedList.Add(this.DeleteDistributionList(new DeleteDistributionListArgs { DistributionListDocId = docId }, true));
                }
            }
            return dto;
        }

        /*
         * -----------------------------------------
         *  Expand distribution list(s)
         * -----------------------------------------
         */
        public ExpandDistributionListsDTO ExpandDistributionLists(ExpandDistributionListsArgs args)
        {
            var dto = new ExpandDistributionListsDTO();
            // Each argument is expanded on its own, in order; a party reachable through several
            // lists appears once per list in the result.
            foreach (var distributionListArgs in args.ExpandArgs)
            {
                dto.ExpandedDistributionLists.Add(this.ExpandDistributionList(distributionListArgs));
            }
            return dto;
        }

        /// <summary>
        /// Method that takes a docId for a dl and expands it using the parameters in the args object.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ExpandDistributionListDTO ExpandDistributionList(ExpandDistributionListArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // recursive is not passed, so nested lists are always expanded on this path.
            var parties = this.ExpandDistributionList(args.DistributionListDocId, args.ReturnOnlyUsers, args.IncludeTeamMembers,
                                                      args.IncludeExternal, args.LimitToAuthority);
            return new ExpandDistributionListDTO(parties.ToArray());
        }

        public List<EsdhParty> ExpandDistributionList(
            int distributionListDocId,
            bool returnOnlyUsers = false,
            bool includeTeamMembers = true,
            bool includeExternal = true,
            int? limitToAuthority = null,
            bool recursive = true)
        {
            // Starts with no seen doc ids; the private overload grows this set as it descends.
            return this.ExpandDistributionList(distributionListDocId, returnOnlyUsers, includeTeamMembers, includeExternal,
                                               limitToAuthority, new List<int>(), recursive);
        }

        public HashSet<EsdhParty> ExpandDistributionLists(
            ICollection<EsdhParty> parties,
            bool returnOnlyUsers,
            bool includeTeamMembers,
            bool includeExternal,
            int? limitToAuthority)
        {
            // Dedupes by doc id, so two party objects with the same doc id count as one.
            var uniqueParties = new HashSet<EsdhParty>(new PrivaVia.Product.F2.Common.EsdhPartySameDocIdEqualityComparer());

            foreach (var party in parties)
            {
                // A party without a doc id cannot be looked up or compared, so it is ignored.
                if (!party.DocId.HasValue)
                {
                    continue;
                }

                // Check whether the distribution list or the party was already added
                if (uniqueParties.Contains(party))
                {
                    continue;
                }

                if (party.IsDistributionList)
                {
                    // A nested list goes to the private expansion, which skips doc ids already
                    // collected. It applies only returnOnlyUsers and an exact AuthorityId match
                    // against limitToAuthority, not the external, team-only or
                    // IsInternalToAuthority filters used for direct parties below. Its result is a
                    // finished list before UnionWith runs, so the lazily read seen ids are never
                    // enumerated while the set changes.
                    uniqueParties.UnionWith(
                        ExpandDistributionList(
                            party.DocId.Value,
                            returnOnlyUsers,
                            includeTeamMembers,
                            includeExternal,
                            limitToAuthority,
                            uniqueParties.Select(p => p.DocId.Value))
                    );
                }
                else
                {
                    // A direct party must pass each filter in this chain; a failing one drops it
                    // without touching the set.
                    if (returnOnlyUsers && !party.IsUser)
                    {
                        continue;
                    }

                    // Excluding external parties also excludes private ones.
                    if (!includeExternal && (party.IsExternal || party.IsPrivate))
                    {
                        continue;
                    }

                    if (party.IsUser)
                    {
                        // Lazy, so the team-only lookup runs at most once per user and only when a
                        // condition below needs it; with team members included and no authority
                        // limit it never runs.
                        var isTeamOnlyMember = new Lazy<bool>(
                            () => EsdhPartyHandler.IsTeamOnlyMember(party.DocId.Value)
                        );
                        if (!includeTeamMembers && isTeamOnlyMember.Value)
                        {
                            continue;
                        }

                        // Only whether limitToAuthority has a value matters here; users are
                        // compared with the current user's authority, not with limitToAuthority
                        // itself. Team-only members pass this check.
                        if (limitToAuthority.HasValue &&
                            !isTeamOnlyMember.Value &&
                            !party.IsInternalToAuthority(CurrentUser.AuthorityId))
                        {
                            continue;
                        }
                    }
                    else if (limitToAuthority.HasValue &&
                             party.IsOrganizationalUnit &&
                             !party.IsInternalToAuthority(CurrentUser.AuthorityId))
                    {
                        // Organizational units outside the current user's authority are dropped
                        // under the same rule; other non-user parties get no authority check.
                        continue;
                    }

                    uniqueParties.Add(party);
                }
            }

            return uniqueParties;
        }

        /// <summary>
        /// Method that takes a docId for a dl and expands it using the parameters in the args object and IN the search term in the searchargs object.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ExpandDistributionListDTO ExpandDistributionListBySearchArgs(ExpandDistributionListBySearchArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.DistributionListDocId, nameof(args.DistributionListDocId)).IsGreaterThan(0);
            Condition.Requires(args.SearchArguments, nameof(args.SearchArguments)).IsNotNull();

            // Argument positions two and four are the ones the private expansion fills with
            // includeTeamMembers and includeExternal, so team members and external contacts are
            // included here.
            var contactDocIds = this.DistributionListHandler.GetContactDocIdsFromList(args.DistributionListDocId, true, false, true).ToList();

            if (contactDocIds.Count > 0)
            {
                // Overwrites PartyDocIds on the caller's search arguments, so the search is
                // confined to the list's contacts and the caller's object keeps this change.
                args.SearchArguments.PartyDocIds = contactDocIds;

                var searchResult = EsdhPartyHandler.Search(args.SearchArguments, null, CurrentUser);

                //Get distinct parties based on docId
                searchResult = searchResult.Distinct(EqualityComparers.FromNullableValueSelector<EsdhParty, int>(p => p.DocId)).ToList();

                // The search result was deduplicated by doc id just above, keeping the first
                // occurrence of each.
                return new ExpandDistributionListDTO(searchResult.ToArray());
            }
            else
            {
                // No contacts: return an empty array and skip the search.
                return new ExpandDistributionListDTO(new EsdhParty[0]);
            }
        }

        private void ValidateIsDistributionList(EsdhParty distributionList)
        {
            // A missing party and a non-list party get the same message, so callers cannot tell
            // them apart.
            if (distributionList == null || !distributionList.IsDistributionList)
                throw new ValidationException("Distributionlist could not be found.");
        }

        private (CreateDistributionListValidationActions, int?) ValidateNameOnCreate(string name, long? currentDistributionListDocId, bool? isPrivateList, string affirmationString, bool createDespiteInactiveDLWithSameName)
        {
            // validationAction is assigned inside the callback, which runs only when a same-named
            // list exists; otherwise it stays None and the returned doc id is null. The .Value in
            // the callback cannot meet null, because ValidateNameIsUnique returns before calling
            // it when isPrivateList is null.
            ValidateNameIsNonNull(name);
            var validationAction = CreateDistributionListValidationActions.None;
            var existingDL =
                this.ValidateNameIsUnique(
                    name,
                    currentDistributionListDocId,
                    isPrivateList,
                    isListActive => validationAction = this.OnNameIsUniqueErrorForCreate(isPrivateList.Value, isListActive, affirmationString, createDespiteInactiveDLWithSameName));
            return (validationAction, existingDL);
        }

        private void ValidateNameOnUpdate(string name, long? currentDistributionListDocId, bool? isPrivateList)
        {
            ValidateNameIsNonNull(name);
            // Any clash, with an active or a deactivated list, throws; isListActive is ignored on
            // update.
            this.ValidateNameIsUnique(name, currentDistributionListDocId, isPrivateList,
                isListActive => this.OnNameIsUniqueErrorForUpdate(isPrivateList.Value));
        }

        /// <summary>
        /// A clash with an active list is a plain error. A deactivated one starts a handshake: the
        /// first call throws a UserInteractionException carrying the prompt and its MD5, the client
        /// shows the prompt and resends with that MD5 as affirmationString, and then the result is
        /// ReactivateList. createDespiteInactiveDLWithSameName skips the prompt, and the result is
        /// still ReactivateList.
        /// </summary>
        private CreateDistributionListValidationActions OnNameIsUniqueErrorForCreate(bool isPrivateList, bool isListActive, string affirmationString, bool createDespiteInactiveDLWithSameName)
        {
            if (isListActive)
            {
                throw new ValidationException(this.GetNameIsNotUniqueErrorMessage(isPrivateList));
            }
            var title = this.GetNameIsNotUniqueAmongDeactivatedListsErrorMessage(isPrivateList);
            var message = _("Do you wish to reactivate it and swap its contents for that of your window?");
            var fullString = title + Environment.NewLine + message;

            // The hash covers the localized text, so the confirmation must come back under the
            // same language and wording that was shown; a changed prompt yields a new hash and a
            // new prompt.
            var md5 = MD5.CalculateMD5String(fullString);
            if (!createDespiteInactiveDLWithSameName && md5 != affirmationString)
            {
                throw new UserInteractionException(fullString)
                {
                    MD5 = md5
                };
            }

            return CreateDistributionListValidationActions.ReactivateList;
        }

        private void OnNameIsUniqueErrorForUpdate(bool isPrivateList)
        {
            throw new ValidationException(this.GetNameIsNotUniqueErrorMessage(isPrivateList));
        }

        private string GetNameIsNotUniqueAmongDeactivatedListsErrorMessage(bool isPrivateList)
        {
            return isPrivateList
                ? _("You have a deactivated private distribution list with the same name.")
                : _("There is a shared deactivated distribution list with the same name.");
        }

        private string GetNameIsNotUniqueErrorMessage(bool isPrivateList)
        {
            return isPrivateList
                ? _("You already have a private distribution list with this name.")
                : _("There is already a shared distribution list with this name.");
        }

        private int? ValidateNameIsUnique(string name, long? currentDistributionListDocId, bool? isPrivateList, Action<bool> onError)
        {
            // Without a known privacy there is no scope to compare in, so the check is skipped and
            // the callback never runs.
            if (isPrivateList == null)
                return null;

            // The true argument takes deactivated lists in as well, which is how a clash with a
            // deactivated list can be found and offered for reactivation.
            var distributionListInfos = EsdhPartyHandler.GetDistributionLists(this.CurrentUser, true);
            // Uniqueness is per privacy scope and case-insensitive in the current culture: a
            // shared list "Board" clashes with a new shared "board" but not with a private
            // "Board". The list being updated is excluded by doc id; on create the id is null and
            // every list is compared. Only the first match is used.
            var existingDL = distributionListInfos.FirstOrDefault(list => list.DocId != currentDistributionListDocId &&
                list.IsPrivate == isPrivateList && list.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));

            if (existingDL == null)
                return null;

            // onError may throw; if it returns, the clashing list's doc id is returned.
            onError(existingDL.IsActive);

            return existingDL.DocId;
        }

        private static void ValidateNameIsNonNull(string name)
        {
            // Null, empty and whitespace-only names are rejected with the same message.
            if (name.IsNullOrWhiteSpace())
                throw new ValidationException(_("The distribution list must have a title."));
        }

        private void ValidateCriteriaDocIds(int? distributionListDocId, List<int> docIdList, bool distributionListIsPrivate)
        {
            // Nothing to validate for a null or empty id list. The remaining checks run in this
            // order and stop at the first failure: self-reference, repeats, private parties in a
            // shared list, unknown ids, party type.
            if (docIdList == null || docIdList.Count == 0) return;

            // Applies only when a list doc id is given; on create there is none yet.
            if (distributionListDocId.HasValue && docIdList.Exists(id => id == distributionListDocId))
                throw new ValidationException(_("A distribution list cannot be added to itself"));

            // Validate that all members are present only once in the list, if not the db save changes is going to fail
            List<EsdhParty> partiesFromRequest;
            // Ids that occur more than once, each reported once. Example: [5, 5, 9, 9, 9, 3]
            // yields [5, 9], and the message names both parties.
            var dblist = docIdList.GroupBy(i => i).Where(l => l.Count() > 1).Select(l => l.First()).ToList();
            if (dblist.Count > 0)
            {
                // Names are looked up only to build the message; inactive parties are included so
                // that inactive repeats can be named too.
                partiesFromRequest = EsdhPartyHandler.GetParties(dblist, this.CurrentUser, ResultObjectType.ExternalParties | ResultObjectType.TopOrganization, ActiveFilterType.All);
                var message = _("The Distributionlist may not contain the same party more than once.");
                foreach (var p in partiesFromRequest)
                    message += "\n" + _("The party '{0}' apperes more than once in the list. Please remove dublicates.", p.Name);

                throw new ValidationException(message);
            }

            // First validate that all users that are associated with ids actually exist
            partiesFromRequest = EsdhPartyHandler.GetParties(docIdList, this.CurrentUser, ResultObjectType.ExternalParties | ResultObjectType.TopOrganization, ActiveFilterType.All);
            // Checked on the parties read for all ids, inactive ones included; a private list may
            // hold private parties.
            if (!distributionListIsPrivate)
            {
                // Not allowed with private external parties in non private DLs
                var privateParties = partiesFromRequest.Where(p => p.IsPrivate).ToList();

                if (privateParties.Count > 0)
                {
                    throw new ValidationException(_("List of criterias for a non-private list must not contain private parties. This contains these: {0}",
                        string.Join(",", privateParties.Select(p => p.Name))));
                }
            }

            var partyDocIdsFromRequest = partiesFromRequest.Select(p => p.DocId.Value).ToList();

            // Ids the read did not return are unknown and are reported together. Example: ids [4,
            // 8] with only party 4 returned reports (8).
            var missingPartyDocIds = docIdList.Except(partyDocIdsFromRequest).ToList();
            if (missingPartyDocIds?.Count > 0)
                throw new ValidationException(_("List of member IDs must be known to F2. The following were not: ({0})", string.Join(",", missingPartyDocIds)));

            // Then validate that all parties are the correct type
            foreach (var p in partiesFromRequest)
                this.ValidateCriteriaDocId(p);
        }

        /// <summary>
        /// Organization types that may not be added through the organization branch of
        /// ValidateCriteriaDocId; a distribution list is still accepted there through its own
        /// IsDistributionList condition.
        /// </summary>
        public List<string> GetForbiddenOrgTypeNamesForCriteria()
        {
            var forbiddenOrgTypes = new List<string> { OrganizationTypeHandler.GetDistributionListTypeName(),
                                                       OrganizationTypeHandler.GetAccessGroupTypeName() };
            return forbiddenOrgTypes;
        }

        /// <summary>
        /// Accepts external parties, parties with a membership id, distribution lists (so lists can
        /// nest) and organizations that are neither teams nor of a forbidden type. Teams get their
        /// own message; anything else gets the generic one. The forbidden type list is rebuilt on
        /// each call that reaches that condition.
        /// </summary>
        public void ValidateCriteriaDocId(EsdhParty p)
        {
            // Validate that the party belongs to a valid type
            if (p.IsExternal || p.MembershipId.HasValue || p.IsDistributionList ||
                (p.IsOrganization
                    && !p.IsTeam
                    && !this.GetForbiddenOrgTypeNamesForCriteria().Contains(p.OrganizationType)))
            { }
            else
            {
                if (p.IsTeam)
                    throw new ValidationException(_("Distributionslists with teams cannot be edited."));

                throw new ValidationException($"Cannot add party '{p.Name}' ({p.DocId.Value}) to the distribution list as it is not a user or an external party or an organization or an authority");
            }
        }

        private EsdhParty ValidateDistributionListDocId(int docId, bool distributionListIsPrivate = false)
        {
            // The read includes private parties and inactive ones, so private and deactivated
            // lists are found here.
            var party = EsdhPartyHandler.GetParties(new List<int> { docId }, this.CurrentUser, ResultObjectType.ExternalParties | ResultObjectType.TopOrganization | ResultObjectType.PrivateParties, ActiveFilterType.All).FirstOrDefault();

            if (party == null)
            {
                // distributionListIsPrivate only picks the message when nothing is found.
                if (distributionListIsPrivate)
                    throw new ValidationException(_("The distribution list is private."));
                throw new ValidationException(_("Distribution list with id {0} was not found.", docId));
            }

            if (!party.IsDistributionList)
                throw new ValidationException(_("The distribution list with id {0} does not correspond to a distribution list.", docId));

            return party;
        }

        private int GetParentOrganizationIdAndTitle(bool isPrivate, out string title)
        {
            int parentDocId;

            if (isPrivate)
            {
                // The user's private external organization is created on first use; if creation
                // also yields null, the method throws.
                var privateExternalOrganization = EsdhPartyHandler.GetPrivateExternalOrganization(this.CurrentUser);
                if (privateExternalOrganization == null)
                    privateExternalOrganization = EsdhOrganization.CreatePrivateExternalOrganization(this.CurrentUser);
                if (privateExternalOrganization == null)
                    throw new ApplicationException(_("Could not create external private organization.\nContact your system Administrator"));
                parentDocId = privateExternalOrganization.DocId.Value;
                title = privateExternalOrganization.DisplayTitle;
            }
            else
            {
                // Requires the user to have an authority; AuthorityId.Value throws
                // InvalidOperationException otherwise.
                parentDocId = this.CurrentUser.AuthorityId.Value;
                title = EsdhOrganization.GetAuthorityTitle(parentDocId);
            }
            return parentDocId;
        }

        private List<EsdhParty> ExpandDistributionList(
            int distributionListDocId,
            bool returnOnlyUsers,
            bool includeTeamMembers,
            bool includeExternal,
            int? limitToAuthority,
            IEnumerable<int> seenDocIds,
            bool recursive = true)
        {
            // Contact ids of this list minus those seen higher up; an empty remainder ends the
            // recursion. Example: A contains B and B contains A; expanding A recurses into B with
            // seen {B}, B's contact A recurses with seen {A, B}, where A's only contact B is
            // excluded and the chain stops.
            var docIds = this.DistributionListHandler.GetContactDocIdsFromList(distributionListDocId, includeTeamMembers, false, includeExternal)
                .Except(seenDocIds)
                .ToList();

            if (docIds.Count == 0)
                return new List<EsdhParty>(0);

            // Parties are looked up for all remaining ids in one call; null entries are skipped
            // below.
            var parties = EsdhPartyHandler.GetPartiesFromRegistry(docIds, this.CurrentUser);
            var returnList = new List<EsdhParty>(parties.Count);

            foreach (var party in parties)
            {
                if (party == null)
                    continue;

                // With recursive false, a nested list is not expanded and is kept as a leaf,
                // subject to the filters below.
                if (party.IsDistributionList && recursive)
                {
                    // Sibling nested lists each get the same seen set, so a party reachable
                    // through two siblings appears twice in the result; the set-based
                    // ExpandDistributionLists removes such repeats.
                    returnList.AddRange(
                        this.ExpandDistributionList(
                            party.DocId.Value,
                            returnOnlyUsers,
                            includeTeamMembers,
                            includeExternal,
                            limitToAuthority,
                            docIds.Concat(seenDocIds)));
                }
                else
                {
                    if (returnOnlyUsers && !party.IsUser)
                        continue;

                    // Exact match on the party's AuthorityId; this applies to every leaf, not only
                    // to users and organizational units as in the set-based overload.
                    if (limitToAuthority.HasValue && party.AuthorityId != limitToAuthority)
                        continue;

                    returnList.Add(party);
                }
            }

            return returnList;
        }
    }
}
