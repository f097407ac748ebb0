/*
 * Checks the report configuration validators against a foundation with the columns title and
 * created and a row limit of 100. Validate collects every problem and then throws one
 * ConfigurationValidationException that carries an Errors list, so each count pins how many
 * separate problems an input yields. A valid configuration returns without throwing.
 */
using CPort.Domain.Configuration;
using CPort.Domain.Exceptions;
using CPort.Domain.Foundation;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class ReportConfigurationValidatorTests
    {
        /// <summary>
        /// Each call builds a new foundation, so one test cannot change the foundation another test
        /// sees.
        /// </summary>
        private static FoundationDTO Foundation() => new FoundationDTO
        {
            Id = "cases",
            Columns = new List<ReportFoundationColumn> { new ReportFoundationColumn { Id = "title" }, new ReportFoundationColumn { Id = "created" } },
            CustomOperators = new List<CustomReportOperator>(),
            MaxRows = 100
        };

        [Fact]
        public void A_configuration_within_its_foundation_passes_and_every_fault_of_one_outside_it_is_reported_at_once()
        {
            new ReportConfigurationValidator(new ConfigurationDTO { Title = "Open cases", FoundationId = "cases", OutputColumnIds = new List<string> { "title", "created" }, MaxRows = 50 }, Foundation()).Validate();

            // This configuration has three problems: an empty title, the output column owner that
            // the foundation lacks, and MaxRows 500 above the foundation's 100.
            var configuration = new ConfigurationDTO { Title = "", FoundationId = "cases", OutputColumnIds = new List<string> { "title", "owner" }, MaxRows = 500 };

            var exception = Assert.Throws<ConfigurationValidationException>(() => new ReportConfigurationValidator(configuration, Foundation()).Validate());

            Assert.Equal(3, exception.Errors.Count);
            Assert.Contains(exception.Errors, e => e.Contains("owner"));
        }

        [Fact]
        public void Filter_conditions_without_column_or_operator_or_with_an_unknown_column_are_reported_not_thrown()
        {
            var configuration = new ConfigurationDTO { Title = "Open cases", FoundationId = "cases", OutputColumnIds = new List<string> { "title" }, MaxRows = 50 };
            // The blank condition lacks both a column and an operator, and the second condition
            // names the unknown column owner. Together these give the three collected errors.
            configuration.FilterConditions.Add(new ReportColumnConditionDTO());
            configuration.FilterConditions.Add(new ReportColumnConditionDTO { ColumnId = "owner", OperatorId = "Equals#cPortOperator", ColumnArguments = { new ValueToken("x") } });

            var exception = Assert.Throws<ConfigurationValidationException>(() => new ReportConfigurationValidator(configuration, Foundation()).Validate());

            Assert.Equal(3, exception.Errors.Count);
            Assert.Contains(exception.Errors, e => e.Contains("owner"));
        }

        [Fact]
        public void A_user_input_with_an_unknown_operator_or_column_is_reported_as_a_fault()
        {
            // Each input has exactly one problem, either an operator the validator refuses for
            // title or the unknown column owner, so each must yield a single error.
            foreach (var (column, op) in new[] { ("title", "Contains#cPortOperator"), ("owner", "Equals#cPortOperator") })
            {
                var input = new ReportColumnConditionDTO { ColumnId = column, OperatorId = op, ColumnArguments = { new ValueToken("x") } };

                var exception = Assert.Throws<ConfigurationValidationException>(() =>
                    new InputConditionValidator(new List<ReportColumnConditionDTO> { input }, Foundation()).ValidateInputConditionsAndValues());

                Assert.Single(exception.Errors);
            }
        }
    }
}
