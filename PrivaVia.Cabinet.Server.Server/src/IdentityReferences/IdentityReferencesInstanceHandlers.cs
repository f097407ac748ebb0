/*
 * Keeps one handler per identity reference type in a dictionary filled once at construction, and
 * sends each typed read, write or lookup to that type's handler. FindReferenceWithType instead
 * asks every handler in turn until one finds the id. Search and SearchByIds split a combined flag
 * value into single types and query each one. They drop access groups the caller may not see,
 * merge what remains and sort it by Reference.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.IdentityReferences;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Routes identity reference operations to a per-type handler. Only the types registered in the
    /// constructor are served; any other type makes the dictionary indexer throw
    /// KeyNotFoundException, except AccessGroupBlank, which Search reads through AccessGroup's handler.
    /// </summary>
    public class IdentityReferencesInstanceHandlers
    {
        // ReSharper disable once InconsistentNaming
        private readonly ILog Logger;

        /// <summary>
        /// A shared localizing delegate, named _ so message texts read as _("text").
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Add throws ArgumentException on a repeated key, so each type can be registered only
        /// once.
        /// </summary>
        private Dictionary<IdentityReferenceItemType, IIdentityReferencesInstanceHandler> InstanceHandlers;

        public IdentityReferencesInstanceHandlers()
        {
            Logger = LogManager.GetLogger(typeof(IdentityReferencesInstanceHandlers));

            InstanceHandlers = new Dictionary<IdentityReferenceItemType, IIdentityReferencesInstanceHandler>();
            InstanceHandlers.Add(IdentityReferenceItemType.Me, new IdentityReferenceHandler<IdentityReferenceMe>());
            InstanceHandlers.Add(IdentityReferenceItemType.MyUnit, new IdentityReferenceHandler<IdentityReferenceMyUnit>());
            InstanceHandlers.Add(IdentityReferenceItemType.DossierSender, new IdentityReferenceHandler<IdentityReferenceDossierSender>());
            InstanceHandlers.Add(IdentityReferenceItemType.ActionCodes, new IdentityReferenceHandler<IdentityReferenceActionCode>());
            InstanceHandlers.Add(IdentityReferenceItemType.DisposalCodes, new IdentityReferenceHandler<IdentityReferenceDisposalCode>());
            InstanceHandlers.Add(IdentityReferenceItemType.JournalPlans, new IdentityReferenceHandler<IdentityReferenceJournalPlan>());
            InstanceHandlers.Add(IdentityReferenceItemType.Keywords, new IdentityReferenceHandler<IdentityReferenceKeyword>());
            InstanceHandlers.Add(IdentityReferenceItemType.AccessGroup, new IdentityReferenceHandler<IdentityReferenceAccessGroup>());
            InstanceHandlers.Add(IdentityReferenceItemType.DistributionList, new IdentityReferenceHandler<IdentityReferenceDistributionList>());
            InstanceHandlers.Add(IdentityReferenceItemType.ExternalParty, new IdentityReferenceHandler<IdentityReferenceExternalParty>());
            InstanceHandlers.Add(IdentityReferenceItemType.Team, new IdentityReferenceHandler<IdentityReferenceTeam>());
            InstanceHandlers.Add(IdentityReferenceItemType.Unit, new IdentityReferenceHandler<IdentityReferenceUnit>());
            InstanceHandlers.Add(IdentityReferenceItemType.User, new IdentityReferenceHandler<IdentityReferenceUser>());
            InstanceHandlers.Add(IdentityReferenceItemType.Deadline, new IdentityReferenceHandler<IdentityReferenceDeadline>());
            InstanceHandlers.Add(IdentityReferenceItemType.ProgressCode, new IdentityReferenceHandler<IdentityReferenceProgressCode>());
            InstanceHandlers.Add(IdentityReferenceItemType.Title, new IdentityReferenceHandler<IdentityReferenceTitle>());
            InstanceHandlers.Add(IdentityReferenceItemType.TaskGuide, new IdentityReferenceHandler<IdentityReferenceTaskGuide>());
        }

        public List<IdentityReference> GetAllReferences()
        {
            var allReferences = new List<IdentityReference>();
            // Results are concatenated in dictionary enumeration order, and access groups are not
            // filtered by party access here as they are in Search.
            foreach (var instanceHandler in InstanceHandlers)
                allReferences.AddRange(instanceHandler.Value.ReadAll());

            return allReferences;
        }

        public List<IdentityReference> GetAllAccessGroupsReferences()
        {
            // Returns every access group with no HasAccessToAccessGroup check.
            return InstanceHandlers[IdentityReferenceItemType.AccessGroup].ReadAll();
        }

        public void DeleteReference(IdentityReferenceItemType type, int idRef)
        {
            InstanceHandlers[type].DeleteReference(idRef);

        }

        public IdentityReference GetReference(IdentityReferenceItemType type, int id)
        {
            return InstanceHandlers[type].GetReference(id);
        }

        public IdentityReference GetReference(IdentityReferenceItemType type, string reference)
        {
            return InstanceHandlers[type].GetReference(reference);
        }

        public int CreateReference(IdentityReferenceItemType type, IdentityReference idRef)
        {
            return InstanceHandlers[type].CreateReference(idRef);
        }

        public void UpdateReference(IdentityReferenceItemType type, IdentityReference idRef)
        {
            InstanceHandlers[type].UpdateReference(idRef);
        }

        public Tuple<IdentityReferenceItemType, IdentityReference> FindReferenceWithType(int id)
        {
            // The same id is tried against every handler. If it exists under several types, the
            // first one enumerated wins.
            IdentityReference reference = null;
            foreach (var type in InstanceHandlers)
            {
                reference = type.Value.GetReference(id);
                if (reference != null)
                {
                    return new Tuple<IdentityReferenceItemType, IdentityReference>(type.Key, reference);
                }
            }

            // Reached only when no handler returned a reference. The failure is logged and then
            // raised as MissingResourceException.
            Logger.Error($"Could not find reference with id '{id}'");
            throw new MissingResourceException(_("An identity reference could not be found"));
        }

        public List<IdentityReference> Search(IdentityReferenceItemType type, string searchText, int numbersToFetch)
        {
            // numbersToFetch goes to each flag's search on its own and not to the merged list. A
            // type with two flags and numbersToFetch 10 can therefore return more than 10 items.
            return Search(type, flag => InstanceHandlers[flag].Search(searchText, numbersToFetch));
        }

        public List<IdentityReference> SearchByIds(IdentityReferenceItemType type, List<int> ids)
        {
            // The same id list is sent to every flag's handler, so an id found under two types
            // shows up once per type.
            return Search(type, flag => InstanceHandlers[flag].GetReferences(ids));
        }

        private List<IdentityReference> Search(IdentityReferenceItemType type, Func<IdentityReferenceItemType, List<IdentityReference>> searchFunc)
        {
            // Splits the combined type into its single flags. Each flag must be registered in
            // InstanceHandlers unless searchFunc ignores the handler map; AccessGroupBlank has no
            // handler of its own and is searched among the access groups.
            var allowedTypes = type.GetFlags(true).Cast<IdentityReferenceItemType>();

            var searchedReferences = new List<IdentityReference>();
            foreach (var itemType in allowedTypes)
            {
                // AccessGroupBlank has no entry in the map, so its rows are read through the
                // AccessGroup key.
                var returnedRefs = searchFunc(itemType == IdentityReferenceItemType.AccessGroupBlank ? IdentityReferenceItemType.AccessGroup : itemType);

                // When both AccessGroup and AccessGroupBlank are set, the access groups are
                // searched twice and each hit is added twice.
                if (itemType == IdentityReferenceItemType.AccessGroup || itemType == IdentityReferenceItemType.AccessGroupBlank)
                {
                    foreach (var idRef in returnedRefs)
                    {
                        // Each access group hit is read again by id to get its PartyNumber, which
                        // costs one extra read per row. If that read finds nothing, or finds
                        // another type, the hit is kept.
                        var ag = GetReference(IdentityReferenceItemType.AccessGroup, idRef.Id) as IdentityReferenceAccessGroup;
                        if (ag != null && !IdentityReferencesHelper.HasAccessToAccessGroup(ag.PartyNumber))
                        {
                            // The caller lacks access to this group's party, so the reference is
                            // left out.
                            continue;
                        }
                        searchedReferences.Add(idRef);
                    }
                }
                else
                {
                    searchedReferences.AddRange(returnedRefs);
                }
            }

            // Always return elements sorted by reference
            var result = searchedReferences
                .OrderBy(r => r.Reference)
                .ToList();
            // OrderBy is stable, so references with equal Reference text keep the order in which
            // their flags were searched.
            return result;
        }
    }
}
