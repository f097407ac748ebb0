/*
 * An integer search template column: it filters by an inclusive range where either end is
 * optional, and it converts database values into nullable int search values.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
  public class SearchTemplateIntColumnDefinition : SearchTemplateColumnDefinition
  {
		public override string GetConditionSQL(SearchTemplateConditionValue conditionValue)
		{
			if (conditionValue is SearchTemplateIntConditionValue intCondition)
			{
				// Parameters are named after the column Id: for Id Age with both ends set, the
				// clause is "(Value) >= @AgeFromValue and (Value) <= @AgeToValue".
				if (intCondition.ConditionFromValue.HasValue && intCondition.ConditionToValue.HasValue)
					return "(" + Value + ") >= @" + Id + "FromValue and (" + Value + ") <= @" + Id + "ToValue";
				else if (intCondition.ConditionFromValue.HasValue)
					return "(" + Value + ") >= @" + Id + "FromValue";
				else if (intCondition.ConditionToValue.HasValue)
					return "(" + Value + ") <= @" + Id + "ToValue";
			}

			return null;
		}

		public override SearchTemplateSearchValue GenerateSearchValue(object rawData)
		{
			switch (rawData)
			{
				case Int64 val:
					// Int64 values below Int32.MaxValue are narrowed to int; any other Int64
					// throws a ValidationException that names the column Title.
					if (val < Int32.MaxValue)
						rawData = (Int32)val;
					else
						throw new ValidationException($"The 64 bit value {val} cannot be assigned to 32 bit integer search template column '{Title}'.");
					break;
			}

			// Any raw value other than DBNull must by now be a boxed int for this unboxing to
			// succeed.
			return new SearchTemplateIntSearchValue { Id = Id, Value = rawData != System.DBNull.Value ? (int?)rawData : null };
		}

		public override SearchTemplateColumnDTO ToDTO()
		{
			var dto = new SearchTemplateIntColumnDTO();
			FillBaseDTO(dto);
			return dto;
		}
	}
}
