/*
 * A string search template column: it filters with like against a parameter named by its Id and
 * maps DBNull to a null value.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
  public class SearchTemplateStringColumnDefinition : SearchTemplateColumnDefinition
  {
		public override string GetConditionSQL(SearchTemplateConditionValue conditionValue)
		{
			if (conditionValue is SearchTemplateStringConditionValue stringCondition)
			{
				if (stringCondition.ConditionValue != null)
					return "(" + Value + ") like @" + Id;
			}

			return null;
		}

		public override SearchTemplateSearchValue GenerateSearchValue(object rawData)
		{
			// Non-null raw data is cast to string, so the column must yield text.
			return new SearchTemplateStringSearchValue { Id = Id, Value = rawData == System.DBNull.Value ? null : (string)rawData };
		}

		public override SearchTemplateColumnDTO ToDTO()
		{
			var dto = new SearchTemplateStringColumnDTO();
			FillBaseDTO(dto);
			return dto;
		}
	}
}
