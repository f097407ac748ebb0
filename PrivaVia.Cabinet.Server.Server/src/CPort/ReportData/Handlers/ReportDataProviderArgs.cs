/*
 * Builds the argument bundle that report data providers consume, validating the inputs on the way
 * in. CreateArgsWithValidation rejects a null foundation or configuration and runs the
 * configuration and input-condition validators. It then merges the saved filter conditions with
 * the user conditions, converts them to domain conditions and splits them into a column tree and a
 * function tree. Each tree ORs conditions on the same column and ANDs across columns, and an empty
 * set yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers;
using CPort.Domain;
using CPort.Domain.Configuration;
using CPort.Domain.Foundation;
using CPort.Domain.Report.Conditions;
using PrivaVia.Log;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
    internal class ReportDataProviderArgs
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ReportDataProviderArgs));

        public FoundationDefinition Foundation { get; private set; }
        public ConfigurationDTO Configuration { get; private set; }
        public List<ReportColumnConditionDTO> UserConditions { get; private set; }
        public ReportCondition ColumnConditions { get; private set; }
        public ReportCondition FunctionConditions { get; private set; }
        public int PageNumber { get; private set; }
        public int? PageSize { get; private set; }

        /// <summary>
        /// Private, so instances only come from CreateArgsWithValidation and pass through its
        /// checks.
        /// </summary>
        private ReportDataProviderArgs()
        {

        }

        public static ReportDataProviderArgs CreateArgsWithValidation(FoundationDefinition foundation,
            ConfigurationDTO configuration,
            List<ReportColumnConditionDTO> userConditions, 
            int pageNumber = 0,
            int? pageSize = null)
        {
            if (foundation is null)
                throw new ArgumentNullException("Missing foundation");

            if (configuration is null)
                throw new ArgumentNullException("Configuration can't be null");

            // A null user list is treated as no user filters, so the validators and the Union
            // below never see null.
            if (userConditions == null)
                userConditions = new List<ReportColumnConditionDTO>();

            // Validation runs before conversion, so the converter below only sees conditions that
            // the validators have accepted.
            new ReportConfigurationValidator(configuration, foundation).Validate();
            new InputConditionValidator(userConditions, foundation).ValidateInputConditionsAndValues();

            var columnConditionConverter = new ReportColumnConditionConverter(foundation);
            // Union merges the saved filters with the user filters and drops duplicates under the
            // DTO's equality. Each remaining condition is then mapped to a domain condition bound
            // to a foundation column and operator.
            var conditionsConfiguration = configuration.FilterConditions
                .Union(userConditions)
                .Select(columnConditionConverter.ToReportColumnCondition)
                .ToList();

            var args = new ReportDataProviderArgs
            {
                Foundation = foundation,
                Configuration = configuration,
                UserConditions = userConditions,
                ColumnConditions = GetColumnCondition(conditionsConfiguration),
                FunctionConditions = GetFunctionCondition(conditionsConfiguration),
                PageNumber = pageNumber,
                PageSize = pageSize
            };
            return args;
        }

        private static ReportCondition GetColumnCondition(List<ReportColumnCondition> conditions) 
            => ConditionListToReportCondition(conditions.Where(c => !c.Column.IsFunctionColumn));

        private static ReportCondition GetFunctionCondition(List<ReportColumnCondition> conditions) 
            => ConditionListToReportCondition(conditions.Where(c => c.Column.IsFunctionColumn));

        /// <summary>
        /// Groups the conditions by column id, ORs the conditions inside each group and ANDs the
        /// groups together. Example: Status=Open, Status=Closed and Owner=7 become (Status=Open OR
        /// Status=Closed) AND Owner=7.
        /// </summary>
        private static ReportCondition ConditionListToReportCondition(IEnumerable<ReportColumnCondition> conditionList)
        {
            if ((conditionList == null || !conditionList.Any()))
            {
                Logger.Info("No conditions supplied");
                return null;
            }

            var result = conditionList
                .GroupBy(condition => condition.Column.Id)
                .Select(
                    group => ReportCondition.ChainOr(
                        group
                            .Select(g => new ReportCondition 
                            { 
                                ColumnCondition = g
                            })
                            .ToList()
                ));

            var mergeConditionResult = ReportCondition.ChainAnd(result);

            return mergeConditionResult;
        }
    }
}
