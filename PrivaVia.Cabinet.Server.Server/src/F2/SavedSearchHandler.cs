using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SavedSearches;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Saved searches (SavedSearch rows): built-in standard searches (no owner), a user's personal
    /// searches (DocId) and a unit's searches (OrgId).
    /// </summary>
    public class SavedSearchHandler
    {
        private readonly GenericHandler<SavedSearch> handler = new GenericHandler<SavedSearch>();

        /// <summary> Stores the search for the user (docId) or the unit (orgId), above the owner's other searches in priority. </summary>
        public SavedSearch CreateSavedSearch(int? docId, string title, XmlDocument searchArgumentsXml, int? orgId = null)
        {
            var ownerSearches = handler.Read("isnull(DocId, -1) = isnull(@docId, -1) and isnull(OrgId, -1) = isnull(@orgId, -1)",
                new Dictionary<string, object> { ["@docId"] = docId, ["@orgId"] = orgId });
            var savedSearch = new SavedSearch
            {
                DocId = docId,
                OrgId = orgId,
                Title = title,
                SearchCriteria = searchArgumentsXml?.OuterXml,
                Priority = ownerSearches.Count == 0 ? 0 : ownerSearches.Max(s => s.Priority) + 1,
            };
            savedSearch.Id = (long)handler.Create(savedSearch);
            return savedSearch;
        }

        /// <summary>
        /// The standard searches, the user's personal searches (args.DocId, else the user's own)
        /// and the searches of the user's unit, each in priority order, the highest first.
        /// </summary>
        public SavedSearchCollection GetSavedSearchesForUser(GetClientSavedSearchesArgs args, EsdhUserInfo userInfo)
        {
            var docId = args?.DocId ?? UserHandler.GetUserId(userInfo);
            var all = handler.Read("DocId is null and OrgId is null or DocId = @docId or OrgId = @orgId",
                new Dictionary<string, object> { ["@docId"] = docId, ["@orgId"] = userInfo.OrganizationId ?? -1 }, -1, "Priority desc");
            var collection = new SavedSearchCollection
            {
                StandardSearches = all.Where(s => s.DocId == null && s.OrgId == null).ToList(),
                PersonalSearches = all.Where(s => s.DocId == docId).ToList(),
                UnitSearches = new List<UnitSearches>(),
                UnitLists = new List<UnitLists>(),
            };
            var unitSearches = all.Where(s => s.OrgId != null && s.OrgId == userInfo.OrganizationId).ToList();
            if (unitSearches.Any())
                collection.UnitSearches.Add(new UnitSearches
                {
                    Unit = EsdhPartyHandler.GetOrganizationAsEsdhParty(userInfo.OrganizationId.Value, userInfo),
                    Searches = unitSearches,
                });
            return collection;
        }
    }
}
