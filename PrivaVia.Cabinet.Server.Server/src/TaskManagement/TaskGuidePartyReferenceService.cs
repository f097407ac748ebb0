/*
 * Stores task-guide party references keyed by a correlation id and resolves them to parties for
 * the current user. Get loads all references of one correlation as a set, and the set overload of
 * ResolveReference tries them in that order, stopping at the first that gives a result. The
 * single-reference overload evaluates the stored values through the environment and then branches
 * on the reference type into a party lookup. Email, CVRCPR and phone lookups go through
 * SearchAndMatchSingle and MatchSingle, which insist on a unique match. Case-party item keys are
 * resolved from the task's dynamic list rows instead.
 */
using System;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using log4net;
using PrivaVia.Utility;
using System.Collections.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuidePartyReferenceService
    {
        /// <summary>
        /// Used only by MatchSingle, to record the candidates when a lookup is ambiguous.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuidePartyReferenceService));
        /// <summary>
        /// Localizes the message of the ValidationException that MatchSingle throws.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        // Email, CVRCPR and phone references pick the organisation's users and units, external
        // contacts and authorities.
        private const EsdhPartySearchArguments.ResultObjectType PartyReferenceResultTypes =
            EsdhPartySearchArguments.ResultObjectType.Users | EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations
            | EsdhPartySearchArguments.ResultObjectType.ExternalParties | EsdhPartySearchArguments.ResultObjectType.Authorities;

        /// <summary>
        /// The one handler that creates, reads and deletes the reference rows, set up by the
        /// constructor.
        /// </summary>
        private GenericHandler<TaskGuidePartyReference> Handler { get; set; }

        public TaskGuidePartyReferenceService()
        {
            Handler = new GenericHandler<TaskGuidePartyReference>();
        }

        /// <summary>
        /// The reference is stored as given; Get for the same correlation then returns it among the
        /// others in Id order.
        /// </summary>
        public void Create(TaskGuidePartyReference partyReference)
        {
            Handler.Create(partyReference);
        }

        /// <summary>
        /// References come back in Id order, which is insertion order. ResolveReference relies on
        /// this order for its first-match rule.
        /// </summary>
        public TaskGuidePartyReferenceSet Get(CorrelationId reference)
        {
            // Both parts of the correlation id are matched, so references of another correlation
            // type with the same numeric id are left out.
            var data = Handler.Read(
                "CorrelationType = @type AND CorrelationId = @id",
                new { type = reference.Type, id = reference.ID },
                -1,
                orderBy: "Id");

            return new TaskGuidePartyReferenceSet(data);
        }

        public void Delete(TaskGuidePartyReferenceSet refs)
        {
            // References are deleted one at a time, so if a delete throws partway, the earlier
            // ones are already gone.
            foreach (var pr in refs.PartyReferences)
            {
                Delete(pr);
            }
        }

        public void Delete(TaskGuidePartyReference taskGuidePartyReference)
        {
            Handler.Delete(taskGuidePartyReference);
        }

        /// <summary>
        /// Returns the first reference that resolves to a party, trying them in stored order, or
        /// null if none resolve. A validation error from any reference stops the search.
        /// </summary>
        public ResolvedPartyReference ResolveReference(TaskGuidePartyReferenceSet references, TaskGuidePartyReferenceEnvironment env)
        {
            // An empty set returns null. A list result with no parties is still not null, so it
            // ends the search as well.
            foreach (var pr in references.PartyReferences)
            {
                var party = ResolveReference(pr, env);

                if (party != null)
                {
                    return party;
                }
            }

            return null;
        }

        /// <summary>
        /// A null reference, an unknown type or an empty evaluated value all fall through to null;
        /// only MatchSingle and the unknown item key case throw.
        /// </summary>
        public ResolvedPartyReference ResolveReference(TaskGuidePartyReference reference, TaskGuidePartyReferenceEnvironment env)
        {
            if (reference == null)
            {
                return null;
            }

            // The organization number is evaluated for every reference type, before the type
            // check, even for CasePartyItemKey, which never uses it.
            var organizationNoRaw = env.ExtractValue<long?>(reference.OrganizationNo, reference.OrganizationNoEvaluationType, "OrganizationNo");
            // The organization number is narrowed to int; a value outside the int range throws an
            // OverflowException.
            var organizationNo = organizationNoRaw == null ? (int?)null : Convert.ToInt32(organizationNoRaw);

            if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.PartyNo)
            {
                var partyNoRaw = env.ExtractValue<long?>(reference.Party1Value, reference.Party1EvaluationType, "PartyNo");

                if (partyNoRaw != null)
                {
                    // The cast to int truncates party numbers above the int range rather than
                    // failing.
                    var parties = EsdhPartyHandler.GetPartiesFromSearchIdHelper((int)partyNoRaw, organizationNo, env.CurrentUser, true);

                    // Only the first search hit is used, so several parties with the same number
                    // do not raise an error here.
                    return ResolvedSinglePartyReference.NewOrNull(parties.FirstOrDefault());
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.Email)
            {
                var email = env.ExtractValue<string>(reference.Party1Value, reference.Party1EvaluationType, "Email");
                if (!string.IsNullOrEmpty(email))
                {
                    var searchArgs = new EsdhPartySearchArguments
                    {
                        ResultTypes = PartyReferenceResultTypes,
                        ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                        Email = email,
                        EmailSearchExplicit = true,
                        RelatedOrganizationDocSearchId = organizationNo
                    };

                    // Email, CVRCPR and phone lookups must match exactly one active party; more
                    // than one is an error and none gives null.
                    return SearchAndMatchSingle(searchArgs, email, env.CurrentUser);
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.Login)
            {
                var login = env.ExtractValue<string>(reference.Party1Value, reference.Party1EvaluationType, "Login");
                // A login lookup returns at most one party, so it skips the uniqueness check that
                // email, CVRCPR and phone go through.
                if (!string.IsNullOrEmpty(login))
                {
                    return ResolvedSinglePartyReference.NewOrNull(EsdhPartyHandler.GetPartyFromLogin(login, organizationNo, env.CurrentUser));
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.CVRCPR)
            {
                var cvrcpr = env.ExtractValue<string>(reference.Party1Value, reference.Party1EvaluationType, "CVRCPR");
                if (!string.IsNullOrEmpty(cvrcpr))
                {
                    // Stays null when no second value is stored, so CVR_P adds no filter in that
                    // case.
                    string cvr_p = null;
                    if (!string.IsNullOrEmpty(reference.Party2Value))
                    {
                        // CVRP is evaluated only when a second value was stored, so an empty one
                        // leaves the search unrestricted.
                        cvr_p = env.ExtractValue<string>(reference.Party2Value, reference.Party2EvaluationType, "CVRP");
                    }

                    var searchArgs = new EsdhPartySearchArguments
                    {
                        ResultTypes = PartyReferenceResultTypes,
                        ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                        CVR = cvrcpr,
                        CVR_P = cvr_p,
                        RelatedOrganizationDocSearchId = organizationNo
                    };

                    return SearchAndMatchSingle(searchArgs, cvrcpr, env.CurrentUser);
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.Phone)
            {
                var phone = env.ExtractValue<string>(reference.Party1Value, reference.Party1EvaluationType, "Phone");
                if (!string.IsNullOrEmpty(phone))
                {
                    var searchArgs = new EsdhPartySearchArguments
                    {
                        ResultTypes = PartyReferenceResultTypes,
                        ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                        Phone = phone,
                        RelatedOrganizationDocSearchId = organizationNo
                    };

                    return SearchAndMatchSingle(searchArgs, phone, env.CurrentUser);
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.UserId)
            {
                var userIdRaw = env.ExtractValue<long?>(reference.Party1Value, reference.Party1EvaluationType, "UserId");
                // The organization number is mapped to an organization id before the user lookup.
                // This mapping runs even when the user id is empty.
                var orgId = GetOrganizationIdFromOrganizationNumberNullable(organizationNo);

                if (userIdRaw != null)
                {
                    // The user id is cast to int the same way as the party number.
                    return ResolvedSinglePartyReference.NewOrNull(EsdhPartyHandler.GetUserAsEsdhParty(orgId, (int)userIdRaw, env.CurrentUser));
                }
            }
            else if (reference.PartyReferenceType == TaskGuidePartyReferenceTypeEnum.CasePartyItemKey)
            {
                var itemKey = env.ExtractValue<string>(reference.Party1Value, reference.Party1EvaluationType, "CasePartyItemKey");
                if (!string.IsNullOrEmpty(itemKey))
                {
                    // The task is cast with as, so a task of another type is treated like a
                    // missing one and also throws below.
                    var taskHandler = new TaskHandler(typeof(CasePartyTask));
                    var casePartyTask = taskHandler.GetTaskForTaskGuide(env.TaskGuideId, itemKey, null) as CasePartyTask;
                    if (casePartyTask == null)
                    {
                        // An item key that names no task is an error rather than an empty result,
                        // so it also stops a set search.
                        throw new MissingResourceException("Unknown item key reference '" + itemKey + "' in party reference.");
                    }

                    // A case-party task with a data source resolves to a list of every row's
                    // party; rows without a CasePartyDocId are skipped.
                    if (casePartyTask.HasDataSource)
                    {
                        //Multiple (one for each node instance)
                        var ds = new TaskDynamicListDataHandler();
                        // The rows are read once into a list before filtering.
                        var rows = ds.Get<CasePartyDynamicListData>(env.TaskGuideInstanceId, itemKey).ToList();
                        // For example, three rows of which one has no CasePartyDocId give a list
                        // of two parties, in row order.
                        var parties = rows.Where(p => p.CasePartyDocId.HasValue).Select(p => EsdhPartyHandler.GetPartyFromPartyRegistry(p.CasePartyDocId.Value, null, env.CurrentUser, true, false, false, false)).ToList();

                        // This result is returned even with no parties, which still counts as
                        // resolved.
                        return new ResolvedListPartyReference(parties);
                    }
                    else if (!casePartyTask.HasDataSource)
                    {
                        //Singleton (no node instances)
                        var ds = new TaskDynamicListDataHandler();
                        // Only the first row without an extension row id counts; rows that have
                        // one are ignored in the singleton case.
                        var row = ds.Get<CasePartyDynamicListData>(env.TaskGuideInstanceId, itemKey)
                            .FirstOrDefault(cpdld => cpdld.ExtensionRowId == null);
                        if (row != null && row.CasePartyDocId.HasValue)
                        {
                            // A row missing or without a CasePartyDocId falls through to the final
                            // null.
                            return ResolvedSinglePartyReference.NewOrNull(EsdhPartyHandler.GetPartyFromPartyRegistry((int)row.CasePartyDocId, null, env.CurrentUser, true, false, false, false));
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// No organization number means no container lookup and a null id, so the user lookup then
        /// runs without an organization.
        /// </summary>
        private int? GetOrganizationIdFromOrganizationNumberNullable(int? organizationNo)
        {
            return organizationNo == null
                ? (int?)null
                : ObjectContainer.Instance
                    .Resolve<IEsdhOrganizationHandler>()
                    .GetOrganizationIdFromSearchId((int)organizationNo);
        }

        /// <summary>
        /// The search arguments passed in are changed in place, which is harmless because each
        /// caller builds new ones.
        /// </summary>
        private ResolvedSinglePartyReference SearchAndMatchSingle(EsdhPartySearchArguments searchArgs, string source, EsdhUserInfo uinf)
        {
            // A user comes back once, with the default job role first, so that one person with
            // several memberships is not taken for several parties.
            searchArgs.MembershipSelection = EsdhPartySearchArguments.UserMembershipSelectionType.PickOne;
            var searchResult = EsdhPartyHandler.Search(searchArgs, null, uinf);
            return MatchSingle(searchResult, source);
        }

        /// <summary>
        /// Ambiguity is logged with the first two candidates before raising an error that is shown
        /// to the user.
        /// </summary>
        private ResolvedSinglePartyReference MatchSingle(List<EsdhParty> parties, string source)
        {
            // More than one match is treated as an error rather than a choice, because a reference
            // must name a single party.
            if (parties.Count > 1)
            {
                Logger.ErrorFormat("Party reference by '{0}' resolved to more than one party", source);
                // Only the first two candidates are logged, even when the search found more.
                Logger.ErrorFormat($"Party 1: Name = '{parties[0].Name}', ID = {parties[0].DocId}, Party no. = {parties[0].DocSearchId}.");
                Logger.ErrorFormat($"Party 2: Name = '{parties[1].Name}', ID = {parties[1].DocId}, Party no. = {parties[1].DocSearchId}.");
                throw new ValidationException(_("Party referenced by '{0}' resolved to more than one party", source));
            }
            else if (parties.Count == 0)
            {
                // No match gives null, so the set search goes on to the next reference.
                return null;
            }
            else
            {
                // Exactly one match is wrapped as a single-party result.
                return new ResolvedSinglePartyReference(parties[0]);
            }
        }
    }
}
