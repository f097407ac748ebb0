/*
 * Converts distribution-list data between an older criteria-based shape and a newer DTO shape, in
 * both directions. CreateDistributionList and CreateSubItem build new sub-item DTOs from criteria
 * infos or party records. CreateShowContents flattens parties into display entries.
 * CreateOldCreateArgs and CreateOldUpdateArgs turn new create and update arguments back into old
 * criteria lists through CreateOldCreateCriteriaArgs. The methods are static, share only the
 * logger, and turn empty synchronization keys into null.
 */
using System.Collections.Generic;

using PrivaVia.Product.F2.Common.DistributionList.Args;
using PrivaVia.Product.F2.Common.DistributionList.DTOs;

using log4net;

namespace PrivaVia.Product.F2.Common.DistributionList
{
	public static class DistributionListFactory
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DistributionListFactory));

		/// <summary>
		/// The header fields come from oldDto.DistributionListDTO.Party and its
		/// AdditionalInfo.Dates. Each info then becomes one sub-item whose concrete type follows
		/// info.Type. Unknown types are logged and skipped, so Content can hold fewer entries than
		/// Infos.
		/// </summary>
		public static DistributionListDTONew CreateDistributionList(DistributionListCriteriaInfosDTO oldDto, int distListDocId)
		{
			string key = oldDto.DistributionListDTO.Party.SynchronizationKey;
			DistributionListDTONew newDto = new DistributionListDTONew
			{
				Name = oldDto.DistributionListDTO.Party.Name,
				DocId = distListDocId,
				SyncronizationKey = string.IsNullOrEmpty(key) ? null : key,
				IsPrivate = oldDto.DistributionListDTO.Party.IsPrivate,
				CreatedDate = oldDto.DistributionListDTO.AdditionalInfo.Dates.CreatedDate,
				EditedDate = oldDto.DistributionListDTO.AdditionalInfo.Dates.EditedDate,
				Content = new List<DistributionListSubItemBaseDTO>()
			};

			foreach (DistributionListCriteriaInfo info in oldDto.Infos)
			{
				// Starts as null so that every handled case must assign it before the shared
				// assignments below run.
				DistributionListSubItemBaseDTO subItem = null;
				// The old request would not return any key if DB Value was empty, the new structure will return key == null
				switch (info.Type)
				{
					case DistributionListCriteriaInfoPartyType.User:
						subItem = new DistributionListUserDTO();
						break;
					case DistributionListCriteriaInfoPartyType.Organization:
						// The mailbox flag is inverted from the old exclude flag. For example,
						// ExcludeSubOrganizationMailBoxes = true gives IncludeUnitMailBoxes =
						// false.
						subItem = new DistributionListUnitDTO
						{
							IncludeUnitMailBoxes = !info.ExcludeSubOrganizationMailBoxes,
							IncludeUsers = info.IncludeSubUsers,
							IncludeSubUnits = info.IncludeSubOrganizations
						};
						break;
					case DistributionListCriteriaInfoPartyType.Private:
						// Private and external parties reuse the old IncludeSubOrganizations flag
						// as IncludeSubParties.
						subItem = new DistributionListPrivatePartyDTO { IncludeSubParties = info.IncludeSubOrganizations };
						break;
					case DistributionListCriteriaInfoPartyType.External:
						subItem = new DistributionListExternalPartyDTO { IncludeSubParties = info.IncludeSubOrganizations };
						break;
					case DistributionListCriteriaInfoPartyType.DistributionList:
						subItem = new DistributionListSubDistributionListDTO
						{
							IsPrivate = info.IsPrivate,
							SynchronizationKey = string.IsNullOrEmpty(info.SynchronizationKey) ? null : info.SynchronizationKey
						};
						break;
					default:
						Logger.Warn($"Skipped distribution sub item due to unknown type");
						// The continue bypasses the shared assignments below, so no null sub-item
						// is dereferenced or added.
						continue;
				}

				// Every sub-item points back to the list being built through distListDocId.
				subItem.DocId = info.Id;
				subItem.ParentDistributionListDocId = distListDocId;
				// The flag is also true for User. User, Private and External take Title, while
				// Organization and DistributionList take Name.
				bool isExternalParty = info.Type == DistributionListCriteriaInfoPartyType.User || info.Type == DistributionListCriteriaInfoPartyType.Private || info.Type == DistributionListCriteriaInfoPartyType.External;
				subItem.Name = isExternalParty ? info.Title : info.Name;
				newDto.Content.Add(subItem);
			}
			
			return newDto;
		}

		/// <summary>
		/// The flags are tested in a fixed order and the first true one decides the entry type. A
		/// party that is both a distribution list and external becomes a distribution-list entry.
		/// External, private and unmatched parties all become person entries. The output keeps the
		/// order of parties.
		/// </summary>
		public static DistributionListShowContentsDTO CreateShowContents(List<EsdhParty> parties)
		{
			DistributionListShowContentsDTO newDto = new DistributionListShowContentsDTO { Contents = new List<DistributionListShowContentsItemBaseDTO>() };
			foreach (EsdhParty p in parties)
			{
				if (p.IsDistributionList)
				{
					DistributionListShowContentsDistributionListDTO newP = new DistributionListShowContentsDistributionListDTO
					{
						Name = p.Name,
						EMailAddress = p.EMail
					};
					newDto.Contents.Add(newP);
				}
				else if (p.IsExternal)
				{
					DistributionListShowContentsPersonDTO newPe = new DistributionListShowContentsPersonDTO
					{
						Name = p.Name,
						EMailAddress = p.EMail
					};
					newDto.Contents.Add(newPe);
				}
				else if (p.IsPrivate)
				{
					DistributionListShowContentsPersonDTO newP = new DistributionListShowContentsPersonDTO
					{
						Name = p.Name,
						EMailAddress = p.EMail
					};
					newDto.Contents.Add(newP);
				}
				else if (p.IsOrganization)
				{
					DistributionListShowContentsUnitDTO newU = new DistributionListShowContentsUnitDTO
					{
						Name = p.Name,
						EMailAddress = p.EMail
					};
					newDto.Contents.Add(newU);
				}
				else
				{
					DistributionListShowContentsPersonDTO newP = new DistributionListShowContentsPersonDTO
					{
						Name = p.Name,
						EMailAddress = p.EMail
					};
					newDto.Contents.Add(newP);
				}
			}

			return newDto;
		}

		/// <summary>
		/// Uses the same flag priority as CreateShowContents. Distribution lists and organizations
		/// use Name; external, private and remaining parties use DisplayTitle.
		/// </summary>
		public static DistributionListSubItemBaseDTO CreateSubItem(EsdhParty party, int parentDistributionListDocId)
		{
			DistributionListSubItemBaseDTO dto;
			bool isExternalParty = false;

			// The old syncronization key value could have been an empty string in DB, in that case it would return ""
			// The new syncronization key value could have been an empty string in DB, in that case it should return null
			if (party.IsDistributionList)
			{
				dto = new DistributionListSubDistributionListDTO
				{
					IsPrivate = party.IsPrivate,
					SynchronizationKey = string.IsNullOrEmpty(party.SynchronizationKey) ? null : party.SynchronizationKey
				};
			}
			else if (party.IsExternal)
			{
				dto = new DistributionListExternalPartyDTO();
				isExternalParty = true;
			}
			else if (party.IsPrivate)
			{
				dto = new DistributionListPrivatePartyDTO();
				isExternalParty = true;
			}
			else if (party.IsOrganization)
				dto = new DistributionListUnitDTO { IncludeUnitMailBoxes = true }; //add unit inboxes by default
			else
			{
				dto = new DistributionListUserDTO();
				isExternalParty = true;
			}

			dto.DocId = party.DocId.Value;
			dto.ParentDistributionListDocId = parentDistributionListDocId;
			dto.Name = isExternalParty ? party.DisplayTitle : party.Name;

			return dto;
		}
		
		/// <summary>
		/// This carries AffirmationString, which the update mapping below does not.
		/// </summary>
		public static CreateDistributionListArgs CreateOldCreateArgs(Args.CreateDistributionListArgsNew newArgs) => new CreateDistributionListArgs
		{
			Name = newArgs.Name,
			IsPrivate = newArgs.IsPrivate,
			Criterias = CreateOldCreateCriteriaArgs(newArgs.Content),
			AffirmationString = newArgs.AffirmationString
		};

		/// <summary>
		/// DocId is mapped to DistributionListDocId; the remaining fields mirror the create
		/// mapping.
		/// </summary>
		public static UpdateDistributionListArgs CreateOldUpdateArgs(UpdateDistributionListArgsNew newArgs)
		{
			return new UpdateDistributionListArgs
			{
				DistributionListDocId = newArgs.DocId,
				Name = newArgs.Name,
				IsPrivate = newArgs.IsPrivate,
				Criterias = CreateOldCreateCriteriaArgs(newArgs.Content)
			};
		}

		/// <summary>
		/// Produces exactly one criteria per sub-item, in the same order, and CriteriaDocId is
		/// always set. Unit flags reverse the mapping in CreateDistributionList, so
		/// UnitInboxesIncluded = true gives ExcludeSubOrganizationMailBoxes = false. Any other
		/// sub-item type carries only its doc id.
		/// </summary>
		public static List<CreateCriteriaArgs> CreateOldCreateCriteriaArgs(List<DistributionListSubItemBaseArgs> newSubItemsArgs)
		{
			var criteriaList = new List<CreateCriteriaArgs>();
			foreach (var subItem in newSubItemsArgs)
			{
				CreateCriteriaArgs criteria = new CreateCriteriaArgs { CriteriaDocId = subItem.DocId };
				if (subItem is DistributionListUnitArgs unitArgs)
				{
					criteria.ExcludeSubOrganizationMailBoxes = !unitArgs.UnitInboxesIncluded;
					criteria.IncludeEmployees = unitArgs.UsersIncluded;
					criteria.IncludeSubOrganizations = unitArgs.SubUnitsIncluded;
				}
				else if (subItem is DistributionListExternalPartyArgs partyExtArgs)
					criteria.IncludeSubOrganizations = partyExtArgs.IncludeSubParties;
				else if (subItem is DistributionListPrivatePartyArgs partyIntArgs)
					criteria.IncludeSubOrganizations = partyIntArgs.IncludeSubParties;

				criteriaList.Add(criteria);
			}

			return criteriaList;
		}
	}
}
