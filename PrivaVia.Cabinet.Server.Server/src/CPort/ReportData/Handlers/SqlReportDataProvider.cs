/*
 * Builds and runs parameterised T-SQL for a report configuration: each query sets the session
 * context 'staffid' from the current user and then selects the configured output columns from the
 * foundation's data source. Conditions are turned recursively into WHERE and HAVING text, and
 * every argument value goes into the shared Parameters dictionary under a generated name, which
 * GetData then attaches to the command. The same instance serves both the row count, which wraps
 * the data query in a derived table, and the data fetch, which uses either OFFSET/FETCH paging or
 * a TOP row limit. SQL errors are logged and rethrown as localized exceptions.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

using CPort.Domain;
using CPort.Domain.Report;
using CPort.Domain.Enums;
using CPort.Domain.Report.Conditions;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
    internal sealed class SqlReportDataProvider : ReportDataProvider
    {
        private static new readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(SqlReportDataProvider));

        /// <summary>
        /// Holds every parameter for the next command. Entries are added and never removed, so one
        /// instance keeps accumulating values across calls.
        /// </summary>
        private readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        private const string Indentation = "  ";

        private static PrivaVia.Product.F2.Common.EsdhUserInfo CurrentUserInfo => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;

        public SqlReportDataProvider(ReportDataProviderArgs args) : base(args)
        {
            // Set once at construction, so the staff id reflects the user resolved at that moment
            // and feeds the @f2StaffId in every generated query.
            Parameters["F2StaffId"] = CurrentUserInfo.StaffId;
        }

        public override long FetchQueryRowCount()
        {
            string sqlQuery = this.CreateRowCountSQL();
            DataTable result = this.GetData(sqlQuery);
            // COUNT_BIG returns bigint, which is why the value is unboxed as Int64.
            return ((Int64)result.Rows[0]["RowCount"]);
        }

        private string CreateRowCountSQL()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("EXEC sp_set_session_context 'staffid', @f2StaffId;");
            builder.AppendLine("SELECT COUNT_BIG (*) as [RowCount]");
            builder.AppendLine("FROM");
            builder.AppendLine("(");
            // True suppresses the inner EXEC because the session context is already set above.
            // False keeps the TOP limit, which also makes the inner ORDER BY legal inside a
            // derived table. As a result, the count never exceeds GetRowLimit().
            builder.AppendLine(this.CreateSql(false, true));
            builder.AppendLine(") as CountTable");
            return builder.ToString();
        }

        public override DataTable FetchData(Int32 pageNumber, Int32? pageSize)
        {
            // Paging applies only when a page size is given and does not exceed the row limit.
            // Otherwise the query falls back to TOP with the row limit.
            Boolean shouldApplyPagination = pageSize.HasValue 
                && !(pageSize.Value > this.GetRowLimit());

            var sql = String.Empty;
            if (shouldApplyPagination)
            {
                sql = this.CreateSql(shouldApplyPagination);
                Parameters["pageSize"] = pageSize;
                // The page number is zero-based: pageSize 50 and pageNumber 2 give rowOffset 100,
                // so rows 101 to 150 are returned. These parameters are added after CreateSql, so
                // they do not shift the @p numbering of that query.
                Parameters["rowOffset"] = pageSize.Value * pageNumber;
            }
            else sql = this.CreateSql(false);

            DataTable resultSet =  this.GetData(sql);            

            return resultSet;
        }        

        private DataTable GetData(string sql)
        {
            DBHandler handler = new DBHandler();
            System.Data.SqlClient.SqlCommand sqlCommand = handler.BuildCommand(sql);
            // The timeout comes from GetTimeOut and is set before execution. Only the first result
            // table is returned.
            sqlCommand.CommandTimeout = this.GetTimeOut();
            GenericHandler<Object>.AddParamsToCommand(sqlCommand, this.Parameters);

            try
            {
                DataSet ds = handler.SqlQuery(sqlCommand);
                return ds.Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex) when (DBHandler.IsTimeoutExpiredException(ex))
            {
                // Within the timeout filter, the original exception is rethrown unchanged when its
                // message lacks "Timeout". Only messages containing it become the localized
                // ArgumentException.
                if (!ex.Message.Contains("Timeout")) throw;

                Logger.Error("An SqlTimeoutException was encountered", ex);
                throw new ArgumentException(_("The report could not be generated because it took too long to retrieve the information. Refine your search by setting up more filters and try again."));
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Other SQL errors are logged with full detail, while the caller receives only a
                // generic localized message. Non-SQL exceptions pass through untouched.
                Logger.Error("An SqlException was encountered", ex);
                throw new Exception(_("An error occoured when creating a report"));
            }
        }

        private String CreateSql(Boolean usePagination, Boolean setSessionContextHasBeenAdded = false)
        {
            // Output columns keep the configured order, and First throws for an id the foundation
            // does not define. The sequence is lazy, so each later use repeats the lookups.
            IEnumerable<ReportFoundationColumn> foundationColumns = this.Configuration.OutputColumnIds
              .Select(s => Foundation.Columns.First(col => col.Id == s));

            StringBuilder builder = new StringBuilder();
            if (!setSessionContextHasBeenAdded) builder.AppendLine("EXEC sp_set_session_context 'staffid', @f2StaffId;");
            builder.AppendLine(usePagination ? "SELECT" : $"SELECT TOP ({this.GetRowLimit()})");
            builder.AppendLine(GetSelectListSql(foundationColumns));
            builder.AppendLine("FROM");
            builder.AppendLine($"{Indentation}{Foundation.DataSourceDefinition}");
            builder.AppendLine("WHERE");
            // WHERE is always written because BuildConditionSql returns "1 = 1" when there are no
            // conditions.
            builder.AppendLine(BuildConditionSql(this.ColumnConditions));

            // When every output column is a function column, GROUP BY is omitted and the
            // aggregates cover the whole filtered source as one group.
            if (foundationColumns.Any(column => !column.IsFunctionColumn))
            {
                builder.AppendLine("GROUP BY");
                builder.AppendLine(GetGroupBySql(foundationColumns));
            }

            builder.AppendLine("HAVING");
            // HAVING holds the conditions on function columns and, like WHERE, falls back to "1 =
            // 1".
            builder.AppendLine(BuildConditionSql(this.FunctionConditions));

            builder.AppendLine("ORDER BY");
            builder.AppendLine(GetOrderByClause(foundationColumns));

            // OFFSET/FETCH needs the ORDER BY written just above, which lists every output column.
            if (usePagination) builder.AppendLine("OFFSET @rowOffset ROWS FETCH NEXT @pageSize ROWS ONLY ");

            return builder.ToString();
        }

        private String BuildConditionSql(ReportCondition columnConditions, String indentation = "")
        {
            if (columnConditions == null)
            {
                return indentation + "1 = 1";
            }
            else if (columnConditions.ColumnCondition != null)
            {
                return indentation + this.GetConditionSql(columnConditions.ColumnCondition);
            }
            else if (columnConditions.LogicalCondition != null)
            {
                String conditionOperator = " " + columnConditions.LogicalCondition.Operator + Environment.NewLine;
                IEnumerable<String> conditions = columnConditions.LogicalCondition.Expressions.Select(con => this.BuildConditionSql(con, indentation + Indentation));

                return $"{indentation}({Environment.NewLine}{String.Join(conditionOperator, conditions)}{Environment.NewLine}{indentation})";
            }

            // Reached only when a condition object has neither part set.
            throw new ArgumentException($"Either {nameof(ReportCondition.ColumnCondition)} or {nameof(ReportCondition.LogicalCondition)} must have a value!", nameof(columnConditions));
        }

        private String GetConditionSql(ReportColumnCondition columnCondition)
        {
            // Function columns are referenced by their bare expression because a SELECT alias
            // cannot be used in WHERE or HAVING.
            String column = GetColumnSql(columnCondition.Column, false);

            switch (columnCondition.Operator.Type)
            {
                case ColumnOperatorType.Equals:
                    String arg = columnCondition.ColumnArguments.First();
                    // On text columns, "*" acts as a wildcard: "ab*c" becomes LIKE with the
                    // parameter value "ab%c". Other column types always compare with "=".
                    if (columnCondition.Column.ColumnType.Equals(ReportColumnDataType.Text) && arg.Contains("*"))
                        return column + " LIKE " + AddParameter(arg.Replace("*", "%"));
                    return column + " = " + AddParameter(arg);
                    
                case ColumnOperatorType.NotEquals:
                    return column + " <> " + AddParameter(columnCondition.ColumnArguments.First());

                case ColumnOperatorType.GreaterThan:
                    return column + " > " + AddParameter(columnCondition.ColumnArguments.First());

                case ColumnOperatorType.GreaterThanOrEqual:
                    return column + " >= " + AddParameter(columnCondition.ColumnArguments.First());

                case ColumnOperatorType.LessThan:
                    return column + " < " + AddParameter(columnCondition.ColumnArguments.First());

                case ColumnOperatorType.LessThanOrEqual:
                    return column + " <= " + AddParameter(columnCondition.ColumnArguments.First());

                case ColumnOperatorType.StartsWith:                    
                    // The "%" is appended to the parameter value, not to the SQL, so the argument
                    // itself is still passed as a parameter.
                    return column + " LIKE " + AddParameter(columnCondition.ColumnArguments.First() + "%");

                case ColumnOperatorType.NotStartWith:                    
                    return column + " NOT LIKE " + AddParameter(columnCondition.ColumnArguments.First() + "%");

                case ColumnOperatorType.Between:
                    // Uses the first two arguments. Skip(1).First throws when only one is given.
                    return $"{column} BETWEEN {AddParameter(columnCondition.ColumnArguments.First())} AND {AddParameter(columnCondition.ColumnArguments.Skip(1).First())}";

                case ColumnOperatorType.HasValue:
                    return column + " IS NOT NULL";

                case ColumnOperatorType.IsEmpty:
                    return column + " IS NULL";

                case ColumnOperatorType.In:
                    return column + " IN (" + AddParameters(columnCondition.ColumnArguments) + ")";

                case ColumnOperatorType.Custom:                   
                    return this.CreateCustomOperatorSql(columnCondition, column);
            }

            // Operator types not listed above are also treated as custom operators.
            return this.CreateCustomOperatorSql(columnCondition, column);
        }

        private String CreateCustomOperatorSql(ReportColumnCondition columnCondition, String left)
        {
            // Definition is a composite format string: {0} receives the column SQL and {1}, {2}
            // receive parameter names, or the comma-separated list for Any. First throws when no
            // custom operator has the matching Id.
            var customOperator = Foundation.CustomOperators.First(op => op.Id == columnCondition.Operator.Id);
            switch (customOperator.ArgumentNumber)
            {
                case RequiredArguments.None:
                    return String.Format(customOperator.Definition, left);

                case RequiredArguments.One:
                    var p1 = AddParameter(columnCondition.ColumnArguments.First());
                    return String.Format(customOperator.Definition, left, p1);

                case RequiredArguments.Two:
                    var p1Two = AddParameter(columnCondition.ColumnArguments.First());
                    var p2Two = AddParameter(columnCondition.ColumnArguments.Skip(1).First());
                    return String.Format(customOperator.Definition, left, p1Two, p2Two);

                case RequiredArguments.Any:
                    return String.Format(customOperator.Definition, left, AddParameters(columnCondition.ColumnArguments));

                default:
                    throw new NotImplementedException($"No implementation for case '{columnCondition.Operator.ArgumentNumber}'");
            }
        }

        private String AddParameters(IEnumerable<Object> values)
        {
            // A null or empty argument list yields an empty string, so the surrounding SQL
            // receives nothing between its parentheses.
            if (values == null || !values.Any()) {
                return String.Empty;
            }
            else if (values.Count() == 1) {
                return this.AddParameter(values.First());
            }
            return String.Join(",", values.Select(v => this.AddParameter(v)));
        }

        private String AddParameter(Object value)
        {
            // The dictionary already holds F2StaffId, so the first generated name is @p2. Because
            // Count only grows, Count + 1 is always above every earlier @p number and never
            // overwrites an existing entry.
            String paramName = $"@p{this.Parameters.Count + 1}";
            this.Parameters[paramName] = value;
            return paramName;
        }

        private static String GetOrderByClause(IEnumerable<ReportFoundationColumn> columns) 
            => Indentation + String.Join("," + Environment.NewLine + Indentation, columns.Select(col => GetColumnSql(col, false)));

        private static String GetGroupBySql(IEnumerable<ReportFoundationColumn> columns) 
            => GetSelectListSql(columns.Where(col => !col.IsFunctionColumn));

        private static String GetSelectListSql(IEnumerable<ReportFoundationColumn> columns) 
            => Indentation + String.Join("," + Environment.NewLine + Indentation, columns.Select(col => GetColumnSql(col, true)));

        /// <summary>
        /// Plain columns become "[Id]". Function columns become "expr AS [Id]" in select lists and
        /// the bare expression elsewhere, or an empty string when no function is set.
        /// </summary>
        private static String GetColumnSql(ReportFoundationColumn col, Boolean includeFunctionName) 
        { 
            if (!col.IsFunctionColumn) 
            {
                return "[" + col.Id + "]";
            }
            else if (includeFunctionName) 
            {
                return col.Function + " AS [" + col.Id + "]";
            }

            return col.Function ?? "";
        }
    }
}
