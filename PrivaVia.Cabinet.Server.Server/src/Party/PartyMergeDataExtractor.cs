/*
 * Builds the merge-data Hashtable entries that describe a dossier's involved parties, for filling
 * merge fields. AddDossierPartyToMergeData first writes one joined list of party names. It then
 * writes each party's fields under several keys: by list position, by a running number, and by a
 * per-type number for parties that have a known dossier party type. Each party's fields can come
 * from the party as passed, from a fresh party-registry lookup, or from both.
 * AddSinglePartyToMergeData does the per-party work. It converts the party object into prefixed
 * and suffixed keys, and can add extra field data and a "_protected" copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	/// <summary>
    /// Extracts all party related mergedata
	/// </summary>
	public class PartyMergeDataExtractor
	{
		/// <summary>
		/// Resolved from the container on every access rather than held, so each registry lookup
		/// uses whatever current-user context is active at that moment.
		/// </summary>
		private ICurrentUserService CurrentUserService
		{
			get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
		}

		private ICurrentUserInformation CurrentUserInformation
		{
			get { return CurrentUserService.Context; }
		}

		/// <summary>
		/// Passed to the party-registry lookups, so parties are fetched on behalf of the current
		/// user.
		/// </summary>
		private EsdhUserInfo CurrentUserInfo
		{
			get { return CurrentUserInformation.CurrentUserInfo; }
		}


		public PartyMergeDataExtractor()
		{

		}

		public void AddDossierPartyToMergeData(Hashtable mergeData, List<EsdhParty> involvedParties, string keyPrefix, bool PartyFromDossier, bool PartyFromRegistry, bool htmlEscapeMergefields = false)
		{
			// Involved party names...
			const string prefix = "";
			const string suffix = "";
			const string separator = "; ";
			// Null entries are dropped before joining, so parties titled "A", null and "B" give
			// "A; B".
			string allPartyNames = StringUtility.Utility.SmartJoin(prefix, suffix, separator, involvedParties.Where(p => p != null).Select(p => p.DisplayTitle).ToArray());
			// The whole key is lower-cased, so a prefix "Case_" gives "case_involvedpartynames".
			// With escaping on, the text is HTML-encoded first and then converted to HTML form.
			mergeData[(keyPrefix + "involvedPartyNames").ToLower()] = htmlEscapeMergefields ? PrivaVia.StringUtility.HtmlTagCleaner.ConvertText2HTML(System.Web.HttpUtility.HtmlEncode(allPartyNames)) : allPartyNames;

			// notypeIndex and typeIndex follow the list position. notypeIndexParty and
			// typeIndexRegistry are running counters that carry on into the typed loop below, so
			// typed parties get numeric keys after the untyped pass.
			int notypeIndex = 0;
			int typeIndex = 0;
			int notypeIndexParty = 0;
			int typeIndexRegistry = 0;


			// Parties attached directly to the dossier
			String key;

			for (int i = 0; i < involvedParties.Count; i++)
			{
				// Dossier-side fields use NodePartySuffix and skip extra field data. Registry-side
				// fields use an empty suffix and include field data. With both flags on, a prefix
				// such as "1_" is written twice, and the two sets differ only by suffix.
				if (PartyFromDossier)
				{
					notypeIndex = i + 1;

					key = keyPrefix + "notype" + notypeIndex + "_";
					AddSinglePartyToMergeData(involvedParties[i], key, MergeFieldConstants.NodePartySuffix, mergeData, htmlEscapeMergefields, true);

					notypeIndexParty++;
					key = keyPrefix + notypeIndexParty + "_";
					AddSinglePartyToMergeData(involvedParties[i], key, MergeFieldConstants.NodePartySuffix, mergeData, htmlEscapeMergefields, true);
				}

				// A party without a DocId can't be looked up and gets no registry-side keys. If
				// the registry returns null, the party as passed is used instead.
				if (PartyFromRegistry && involvedParties[i].DocId != null)
				{
					typeIndex = i + 1;

					key = keyPrefix + "notype" + typeIndex + "_";
					var currentParty = EsdhPartyHandler.GetPartyFromPartyRegistry(involvedParties[i].DocId.Value, null, CurrentUserInfo, true, false, false, false)
                                       ?? involvedParties[i];
					AddSinglePartyToMergeData(currentParty, key, "", mergeData, htmlEscapeMergefields, false);

					typeIndexRegistry++;
					key = keyPrefix + typeIndexRegistry + "_";
					AddSinglePartyToMergeData(currentParty, key, "", mergeData, htmlEscapeMergefields, false);
				}
			}

			// Parties attached to the dossier, but as a specific type
			IEnumerable<EsdhParty> typedParties = involvedParties.Where(p => p.DossierPartyTypeId > 0);
			List<EnumTypeItem> dossierPartyTypes = new DossierPartyTypeHandler().GetAllPartyTypes(true);

            var partyTypeIndices = new Hashtable();

			foreach (EsdhParty party in typedParties)
			{
				EnumTypeItem partyType = dossierPartyTypes.FirstOrDefault(p => p.Id == party.DossierPartyTypeId);
				// A party whose type id isn't among the returned party types gets no typed keys
				// and doesn't advance the running numeric counters.
				if (partyType != null)
				{
                    notypeIndex++;
                    // Each type title keeps its own counter starting at 1, so two parties of one
                    // type and one of another get Title1_, Title2_ and Other1_.
                    if (partyTypeIndices.ContainsKey(partyType.Title))
                    {
                        object obj1 = partyTypeIndices[partyType.Title];
                        // partyTypeIndices is written back after each increment, so each party of a
                        // type gets the next number.
                        notypeIndex = (int)obj1;
                        notypeIndex++;
                        partyTypeIndices[partyType.Title] = notypeIndex;
                    }
                    else
                    {
                        partyTypeIndices.Add(partyType.Title, 1);
                        notypeIndex = 1;
                    }

					if (PartyFromDossier)
					{
                        // Example: with three involved parties, one of them typed, the running
                        // counter was left at 3, so this party also gets "4_" besides its typed
                        // key.
                        key = keyPrefix + partyType.Title + notypeIndex + "_".ToLower();
						AddSinglePartyToMergeData(party, key, MergeFieldConstants.NodePartySuffix, mergeData, htmlEscapeMergefields, true);

						notypeIndexParty++;
                        key = keyPrefix + notypeIndexParty + "_".ToLower();
						AddSinglePartyToMergeData(party, key, MergeFieldConstants.NodePartySuffix, mergeData, htmlEscapeMergefields, true);
					}

					if (PartyFromRegistry && party.DocId != null)
					{
                        key = keyPrefix + partyType.Title + notypeIndex + "_".ToLower();
						var currentParty = EsdhPartyHandler.GetPartyFromPartyRegistry(party.DocId.Value, null, CurrentUserInfo, true, false, false, false)
                                           ?? party;
						AddSinglePartyToMergeData(currentParty, key, "", mergeData, htmlEscapeMergefields, false);

						typeIndexRegistry++;
                        key = keyPrefix + typeIndexRegistry + "_".ToLower();
						AddSinglePartyToMergeData(currentParty, key, "", mergeData, htmlEscapeMergefields, false);
					}
				}
			}
		}



		/// <summary>
		/// Tilføjer stamdata på eID-party til merge dataen.
		/// </summary>
		public void AddSinglePartyToMergeData(EsdhParty party, string mergePrefix, string mergeSuffix, Hashtable mergeData, bool htmlEscapeMergefields = false, bool skipFieldData = false)
		{
			// Writes every party property into the shared table under the given prefix and suffix.
			HashtableUtil.AddTableToHashTable(mergeData, HashtableUtil.ConvertObjectToHashtable(party, true, false, true, mergePrefix, mergeSuffix, true, htmlEscapeMergefields));

			// Field data is only fetched when the caller doesn't skip it and the party has a
			// DocId. Its keys use the prefix followed by "fielddata_".
			if (!skipFieldData && party.DocId != null)
			{
				Hashtable fieldMergedata = new BaseMergeDataExtractor().ExtractPartyFieldData(party.DocId.Value, mergePrefix + "fielddata_", htmlEscapeMergefields, party);
				HashtableUtil.AddTableToHashTable(mergeData, fieldMergedata);
			}

			// When the protected-address prefix setting is empty, no "_protected" fields are
			// written. Otherwise a second full set goes out with "_protected" added to the suffix.
			// The setting is passed to the conversion only for parties flagged with a protected
			// address.
			if (!String.IsNullOrEmpty(PrivaVia.CPR.CPRAppSettings.ProtectedAddressPrefix))
			{
				if (party.ProtectedAddress)
					HashtableUtil.AddTableToHashTable(mergeData, HashtableUtil.ConvertObjectToHashtable(party, true, false, true, mergePrefix, mergeSuffix + "_protected", true, htmlEscapeMergefields, PrivaVia.CPR.CPRAppSettings.ProtectedAddressPrefix));
				else
					HashtableUtil.AddTableToHashTable(mergeData, HashtableUtil.ConvertObjectToHashtable(party, true, false, true, mergePrefix, mergeSuffix + "_protected", true, htmlEscapeMergefields));
			}
		}
	}
}
