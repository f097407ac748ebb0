/*
 * An enum-valued search template column: it filters by equality with a parameter and turns stored
 * raw values into the title of the matching dynamic enum item.
 */
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
  public class SearchTemplateEnumColumnDefinition : SearchTemplateColumnDefinition
  {
		#region Properties
		private IDynamicEnums _enumsService;
		/// <summary>
		/// Taken from DynamicEnums.Impl on first use and then cached for the lifetime of the
		/// instance.
		/// </summary>
		private IDynamicEnums EnumsService
		{
			get
			{
				if (_enumsService == null)
				{
					_enumsService = DynamicEnums.Impl;
				}
				return _enumsService;
			}
		}
		#endregion

    [XmlAttributeAttribute("EnumTypeId")]
    public string EnumTypeId {
      get;set;
    }

    [XmlAttributeAttribute("MatchOn")]
    public SearchTemplateEnumColumnMatchTypeEnum MatchOn {
      get;set;
    }

		public override string GetConditionSQL(SearchTemplateConditionValue conditionValue)
		{
			if (conditionValue is SearchTemplateEnumConditionValue enumCondition)
			{
				if (enumCondition.ConditionValue != null)
					return "(" + Value + ") = @" + Id;
			}

			return null;
		}

		private EnumTypeItem GetMatchingEnumTypeItem(string rawString)
		{
			// MatchOn picks the item field that the raw database string is compared with;
			// Abbreviation and any unlisted value compare against Abbreviation. The first match
			// wins.
			switch (MatchOn)
			{
				case SearchTemplateEnumColumnMatchTypeEnum.Title:
					return EnumsService.GeneralTypeItemList(EnumTypeId).FirstOrDefault(e => e.Title == rawString);
				case SearchTemplateEnumColumnMatchTypeEnum.ExternalId:
					return EnumsService.GeneralTypeItemList(EnumTypeId).FirstOrDefault(e => e.ExternalId == rawString);
				case SearchTemplateEnumColumnMatchTypeEnum.Abbreviation:
				default:
					return EnumsService.GeneralTypeItemList(EnumTypeId).FirstOrDefault(e => e.Abbreviation == rawString);
			}
		}

		public override SearchTemplateSearchValue GenerateSearchValue(object rawData)
		{
			if (rawData == System.DBNull.Value)
			{
				return new SearchTemplateEnumSearchValue { Id = Id, Value = null };
			}
			else
			{
				// A non-string raw value becomes null here, so the result carries a null Value; a
				// string with no matching item is kept unchanged.
				string val = rawData as string;
				if (val != null)
				{
					EnumTypeItem item = GetMatchingEnumTypeItem(val);
					if (item != null)
						val = item.Title;
				}

				return new SearchTemplateEnumSearchValue { Id = Id, Value = val };
			}
		}

		public override SearchTemplateColumnDTO ToDTO()
		{
			var dto = new SearchTemplateEnumColumnDTO();
			FillBaseDTO(dto);
			dto.EnumTypeId = EnumTypeId;
			dto.MatchOn = MatchOn;
			return dto;
		}
	}
}
