/*
 * Turns a search template into SQL: a filter query that selects matching identities, a value query
 * that fetches every column for given entities, and a cross-apply fragment for an outer query.
 * Columns supply their condition SQL and parameter values, keyed by column Id. GenerateValuesDict
 * runs the value query and groups the values of each row under its identity. ToDTO maps the
 * template to a case or party DTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
	public partial class SearchTemplateDefinition
	{
		#region Nested class: SqlAndColumns
		public class SqlAndColumns
		{
			public string Sql { get; set; }
			public List<SearchTemplateColumnDefinition> Columns { get; set; }
			public Dictionary<string, object> Parameters { get; set; }
		}
		#endregion SqlAndColumns
		public string GenerateSQL(List<SearchTemplateConditionValue> conditions, Dictionary<string, object> parameters)
		{
			string sqlTemplate = "select {0} from {1} where {2}";
			// The template's own Condition is the starting clause, and column conditions are
			// joined to it with " and "; if all of them stay empty, null is returned instead of a
			// query.
			string condition = string.IsNullOrWhiteSpace(Condition) ? "" : Condition;
			foreach (var conditionValue in conditions)
			{
				var column = Columns.FirstOrDefault(c => c.Id == conditionValue.Id);
				if (column == null)
					continue;

				// When DataSource is a parenthesized subquery, only the text after its last
				// closing parenthesis is handed to the column; for "(select * from t) x" that is "
				// x".
				var dataSource = DataSource.ToLower().Trim(' ').StartsWith("(select")
					? DataSource.Substring(DataSource.LastIndexOf(')') + 1)
					: DataSource;

				var subCondition = column.GenerateSQL(conditionValue, dataSource);
				if (string.IsNullOrWhiteSpace(subCondition))
					continue;

				condition += (string.IsNullOrWhiteSpace(condition) ? "" : " and ") + subCondition;
				// Parameter values go into the caller's dictionary, which must be bound to the
				// command that runs the returned SQL.
				column.GetParameterValues(conditionValue, parameters);
			}

			return string.IsNullOrWhiteSpace(condition)
				? null
				: string.Format(sqlTemplate, Identity, DataSource, condition);
		}

		public SqlAndColumns GenerateValueSql<T>(IEnumerable<T> entityIds, SearchTemplateSearchArgs args)
		{
			var parameters = new Dictionary<string, object>();
			const string sqlTemplate = "select {0} from {1} where {2}";
			var matchedColumns = new List<SearchTemplateColumnDefinition>();
			// With a nonblank Identity, the select list opens with the identity and each column is
			// appended as ", (Value) Id"; that Id alias is the name GenerateValuesDict reads back.
			string columnsSql = Identity;
			string condition = "1=1";

			foreach (SearchTemplateColumnDefinition column in Columns)
			{
				var value = args.ConditionValues.FirstOrDefault(cv => cv.Id == column.Id);
				if (value != null && value.HasCondition())
				{
					string columnCondition = column.GetConditionSQL(value);
					if (columnCondition != null)
						condition += " and " + columnCondition;
					value.GetParameterValues(value.Id, parameters);
				}

				matchedColumns.Add(column);
				//id, id, ...
				columnsSql += string.IsNullOrWhiteSpace(columnsSql) ? "(" + column.Value + ") " + column.Id : ", (" + column.Value + ") " + column.Id;
			}
			return new SqlAndColumns
			{
				Sql = string.Format(sqlTemplate, columnsSql, DataSource, Identity + " in (" + PrivaVia.StringUtility.Utility.SmartJoin("", "", ", ", entityIds.Select(i => i.ToString()).ToArray()) + ") and " + condition),
				Columns = matchedColumns,
				Parameters = parameters
			};
		}
		
		/// <summary>
		/// Builds a select list aliased "{template Id}_{column Id}" and a cross apply, named
		/// searchtemplate_{Id}, that filters DataSource to rows whose Identity equals
		/// identitySqlVariable. Unlike GenerateValueSql, this method collects no parameter values.
		/// </summary>
		public (string SelectColumns, string CrossApply) GenerateCrossApply(List<SearchTemplateConditionValue> conditionValues, string identitySqlVariable)
		{
			var selectColumns = "";
			var condition = " 1=1 ";
			foreach (var column in Columns)
			{
				// A Value containing a space is treated as an expression and wrapped in
				// parentheses; otherwise it names a column of the applied alias, so template T,
				// column C and Value Name give "[searchtemplate_T].[Name] T_C".
				var selectColumn = column.Value.Contains(" ") ? $"({column.Value}) {Id}_{column.Id}" : $"[searchtemplate_{Id}].[{column.Value}] {Id}_{column.Id}";

				selectColumns += (string.IsNullOrWhiteSpace(selectColumns) ? "" : ", ") + selectColumn;

				var conditionValue = conditionValues.FirstOrDefault(cv => cv.Id == column.Id);
				if (conditionValue != null && conditionValue.HasCondition())
				{
					string columnCondition = column.GetConditionSQL(conditionValue);
					if (columnCondition != null)
						condition += " and " + columnCondition;
				}
			}

			var crossApply = string.Format("cross apply (select * from {0} where {1} = {2} and {4}) {3}", new object[]
			{
				DataSource,
				Identity,
				identitySqlVariable,
				"searchtemplate_" + Id,
				condition
			});
			
			return (selectColumns, crossApply);
		}
		
		public Dictionary<T, List<List<SearchTemplateSearchValue>>> GenerateValuesDict<T>(IEnumerable<T> ids, SearchTemplateSearchArgs args)
		{
			var dict = new Dictionary<T, List<List<SearchTemplateSearchValue>>>();

			// Skipping the query when there are no ids avoids an empty in list in
			// GenerateValueSql.
			if (ids.Any())
			{
				SqlAndColumns sqlAndColumns = GenerateValueSql(ids, args);
				var handler = new DBHandler();
				handler.Open();
				var command = handler.BuildCommand(sqlAndColumns.Sql);
				GenericHandler<F2Case>.AddParamsToCommand(command, sqlAndColumns.Parameters);
				var dataSet = handler.SqlQuery(command, "x");
				var table = dataSet.Tables[0];
				foreach (DataRow row in table.Rows)
				{
					var values = new List<SearchTemplateSearchValue>();
					foreach (var column in sqlAndColumns.Columns)
					{
						var value = column.GenerateSearchValue(row[column.Id]);
						values.Add(value);
					}

					// The identity is unboxed directly to T, so T must match the boxed type of the
					// Identity column exactly. An identity can appear in several rows, and each
					// row adds one more list.
					var id = (T)row[Identity];
					if (dict.TryGetValue(id, out List<List<SearchTemplateSearchValue>> searchValues))
					{
						//add to the list since there are multiple search values for the same thing
						searchValues.Add(values);
					}
					else
					{
						dict[id] = new List<List<SearchTemplateSearchValue>> { values };
					}
				}
			}
			return dict;
		}

		private void PopulateDTO(SearchTemplateDTO dto)
		{
			dto.Id = Id;
			dto.Title = Title;
			dto.Columns = Columns.Select(c => c.ToDTO()).ToList();
			dto.PopulateSpecificDTO();
		}

		public SearchTemplateDTO ToDTO()
		{
			// Only Case and Party entities are mapped; any other Entity throws
			// NotImplementedException.
			switch (Entity)
			{
				case SearchTemplateEntityEnum.Case:
					var caseDto = new CaseSearchTemplateDTO();
					PopulateDTO(caseDto);
					return caseDto;
				case SearchTemplateEntityEnum.Party:
					var partyDto = new PartySearchTemplateDTO();
					PopulateDTO(partyDto);
					return partyDto;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
