/*
 * Maps a party to the ids of an organization unit and all of that unit's parents, returning them
 * as a read-only list wrapped in a Result. A unit party is looked up by its membership
 * organization id and a user party by its own doc id. Any other category yields a failure Result
 * instead of an exception.
 */
namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    using PrivaVia.Cabinet.Server.Server.Members;
    using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
    using PrivaVia.Functional;
    using PrivaVia.Product.F2.Common;
    using CuttingEdge.Conditions;
    using System.Collections.ObjectModel;

    internal class UnitHierarchyFinder : IUnitHierarchyFinder
    {
        /// <summary>
        /// Resolved from the container on every access.
        /// </summary>
        private IEsdhOrganizationHandler OrganizationHandler => PrivaVia.Castle.ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

        /// <summary>
        /// Finds the hierarchies, e.g. the parent units - including itself. 
        /// </summary>
        public Result<ReadOnlyCollection<int>> Find(EsdhParty party)
        {
            Condition.Requires(party, nameof(party)).IsNotNull();
            // DocId must be present even for a unit, although a unit is looked up by its
            // membership organization id instead.
            Condition.Requires(party.DocId, nameof(party.DocId)).IsNotNull();

            switch (party.PartyCategory)
            {
                case PartyCategory.Unit: 
                    return Result.Ok(this.Find(party.MembershipOrganizationId.Value));
                case PartyCategory.User: 
                    return Result.Ok(this.Find(party.DocId.Value));
                default:
                    return Result.Failure<ReadOnlyCollection<int>>(
                        new PrivaVia.Functional.Error($"Sender of type: '{party.PartyCategory}' is not valid for this operation."));
            }
        }

        public ReadOnlyCollection<int> Find(int unitDocId)
        {
            // The handler's list is wrapped as read-only, so callers cannot alter it through the
            // returned collection.
            return this.OrganizationHandler
                .GetDocSearchIdOfGivenOrganizationAndItsParents(unitDocId)
                .AsReadOnly();
        }

    }
}
