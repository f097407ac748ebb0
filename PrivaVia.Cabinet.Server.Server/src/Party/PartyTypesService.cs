/*
 * Builds the lookup for involved-party types: every party type from DossierPartyTypeHandler plus,
 * only when InvolvedPartiesTypes_ShowRegistryParties is set, the registry parties for the
 * requested doc ids, active or not, excluding teams.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public class PartyTypesService
	{
		private F2.DossierPartyTypeHandler PartyTypeHandler { get; set; }

		public PartyTypesService()
		{
			PartyTypeHandler = new F2.DossierPartyTypeHandler();
		}

		public GetInvolvedPartiesTypesDTO GetInvolvedPartiesTypes(GetInvolvedPartiesTypesArgs args)
		{
			// A null args throws before any lookup is made.
			Condition.Requires(args, "args").IsNotNull();

			// When the setting is off, RegistryParties is null rather than an empty list.
			List<EsdhParty> registryParties = PartyAppSettings.InvolvedPartiesTypes_ShowRegistryParties
				? EsdhPartyHandler.GetParties(
					args.PartyDocIds,
					ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo,
					EsdhPartySearchArguments.ResultObjectType.AllButTeams,
					EsdhPartySearchArguments.ActiveFilterType.All)
				: null;

			var partyTypes = PartyTypeHandler.GetAllPartyTypes(false);
			
			return new GetInvolvedPartiesTypesDTO
			{
				ActivePartyTypes = partyTypes,
				RegistryParties = registryParties
			};
		}
	}
}
