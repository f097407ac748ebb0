/*
 * Party fields grouped by party type, in two sets: registry party types and node party types. Each
 * group stores its core and extra fields as key/value arrays. The nested individual form holds the
 * same fields as dictionaries for a single party.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class FilteredPartyInfoDTO
	{
		public FilteredPartyInfoByTypeDTO[] PartyTypeInfo { get; set; }

		public FilteredPartyInfoByTypeDTO[] NodePartyTypeInfo { get; set; }

		public class IndividualFilteredPartyInfoDTO
		{
			public string PartyType {  get; set; }

			public string NodePartyType { get; set; }

			public System.Collections.Generic.Dictionary<string, string> CorePartyFields { get; set; }

			public System.Collections.Generic.Dictionary<string, string> ExtraPartyFields { get; set; }
		}

		public class FilteredPartyInfoByTypeDTO
		{
			public string Type { get; set; }

			public StringsKeyValuePair[] CorePartyFields { get; set; }

			public StringsKeyValuePair[] ExtraPartyFields { get; set; }
		}
	}
}
