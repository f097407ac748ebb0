/*
 * Checks a report configuration against the foundation it reports on. Validate runs every check in
 * a fixed order. Each check appends localized messages to one shared list instead of stopping. If
 * any messages were found, Validate throws a single ConfigurationValidationException carrying all
 * of them.
 */
using CPort.Domain.Configuration;
using CPort.Domain.Configuration.Interfaces;
using CPort.Domain.Exceptions;
using CPort.Domain.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;
using PrivaVia.Log;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Validators
{
    public sealed class ReportConfigurationValidator
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportConfigurationValidator));
        private IFoundation Foundation { get; }
        private IConfiguration Configuration { get; }
        

        /// <summary>
        /// Never cleared, so a second Validate call on the same instance repeats earlier messages.
        /// </summary>
        private List<string> ValidationErrors { get; } = new List<string>();

        public ReportConfigurationValidator(IConfiguration configuration, IFoundation foundation)
        {
            Configuration = configuration;
            Foundation = foundation;
        }
        public void Validate()
        {
            Logger.Info($"Validating configuration with node id: {Configuration.NodeId}");

            ValidateThatConfigurationHasTitle();
            ValidateThatConfigurationOutPutsData();
            ValidateAllOutputColumnsExist();
            ValidateAllConditionsAreValid();
            ValidateRowRestrictions();
            ValidateTimeOutRestrictions();
            ValidatePivotAndColumns();
            

            if (ValidationErrors.Any())
                throw new ConfigurationValidationException(ValidationErrors);
        }

        private void ValidateThatConfigurationHasTitle()
        {
            if (Configuration.Title.IsNullOrEmpty())
                ValidationErrors.Add(_("A configuration must have a title"));
        }

        private void ValidateThatConfigurationOutPutsData()
        {
            if (!Configuration.OutputColumnIds.Any())
                ValidationErrors.Add(_("No outputs have been chosen in configuration: {0}", Configuration.Title));
        }

        private void ValidateAllOutputColumnsExist()
        {
            // Set difference of configured output ids minus the foundation's column ids. For
            // example, outputs [A, B, Z] against columns [A, B] reports Z, and a repeated unknown
            // id is listed once.
            var nonExistentColumns = Configuration.OutputColumnIds.Except(Foundation.Columns.Select(column => column.Id)).ToList();

            if(nonExistentColumns.Any())
                ValidationErrors.Add(_("Configurations outputs column {0} but it does not exist in its foundation", string.Join(", ", nonExistentColumns)));
        }

        private void ValidateAllConditionsAreValid()
        {
            // Filter and input conditions are checked by their own validators, whose returned
            // messages are appended unchanged.
            ValidationErrors.AddRange(new FilterConditionValidator(Configuration.FilterConditions, Foundation).ValidateConditions());
            ValidationErrors.AddRange(new InputConditionValidator(Configuration.InputConditions, Foundation).ValidateConditions());
        }

        private void ValidateRowRestrictions()
        {
            // A null foundation limit means no limit, and an equal value passes: with a foundation
            // MaxRows of 1000, 1000 is valid and 1001 is not.
            bool validRows = Foundation.MaxRows == null || Configuration.MaxRows <= Foundation.MaxRows;

            if (validRows)
                return;

            ValidationErrors.Add(_("The value for 'Number of Rows' exceeds the limit set by the foundation"));
        }

        private void ValidatePivotAndColumns()
        {
            // Pivoting needs at least two output columns. A pivot with zero columns is reported
            // here and also by the output check, giving two messages.
            if (Configuration.Pivot && Configuration.OutputColumnIds.Count < 2)
                ValidationErrors.Add(_("Pivoting data with just one column is not possible. Please select at least two columns to enable pivoting data."));
        }


        private void ValidateTimeOutRestrictions()
        {
            // Same rule as the row limit: a null foundation timeout imposes none, and a value
            // equal to the limit passes.
            bool validTimeoutSeconds = Foundation.TimeoutSeconds == null || Configuration.TimeoutSeconds <= Foundation.TimeoutSeconds;

            if (validTimeoutSeconds)
                return;

            ValidationErrors.Add(_("The value for 'Timeout' exceeds the limit set by the foundation"));
        }
    }
}
