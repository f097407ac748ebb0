/*
 * Describes one document entry of a form, stored in the "TaskGuideFormDocument" relation, and
 * turns it at run time into zero or more Document objects. GetTemplateDocuments first checks the
 * optional Enabled expression against a calculation environment that is only built when needed. It
 * then either loads one template by its path, or reads a comma-separated list of document ids from
 * a record field and keeps the ids the current user may read. Form_Id is set afterwards through
 * RegisterForeignKeys, and the template path can be replaced through UpdateTemplatePath.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia;
    using PrivaVia.Cabinet.Server.Server.F2;
    using PrivaVia.Castle;
    using PrivaVia.Database.Generic;
    using PrivaVia.Database.Generic.LoggingProvider;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using PrivaVia.Product.F2.Common.Extensions;
    using static PrivaVia.Product.F2.Common.NodeAccess;
    using PrivaVia.Product.F2.Common.TaskManagement;
    using log4net;
    using PrivaVia.Utility;

    [Relation("TaskGuideFormDocument")]
    public class FormDocument
    {
        /// <summary>
        /// Formats and localizes message text as `_(format, args)`. It is used for the exception
        /// raised when a template is missing.
        /// </summary>
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static ILog Logger = log4net.LogManager.GetLogger(typeof(FormDocument));

        /// <summary>
        /// Resolved from the container on every read and not cached, so each use in a loop asks the
        /// current user service again.
        /// </summary>
        protected EsdhUserInfo CurrentUserInfo => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long Form_Id { get; protected set; }

        public string DocumentTitle { get; protected set; }

        public string TemplateDocument_Path { get; protected set; }

        public string AttachedDocument_DataField { get; protected set; }

        public string TargetDataField { get; protected set; }

        /// <summary>
        /// Stored in the "Enabled" column. When it is null, GetTemplateDocuments skips the enabled
        /// check and treats the document as enabled.
        /// </summary>
        [Mapping(ColumnName = "Enabled")]
        public string EnabledExprString { get; protected set; }

        private VarNamer _varNamer;

        /// <summary>
        /// Created on first use and then reused for the rest of this object's life.
        /// </summary>
        protected VarNamer VarNamer => _varNamer ??= VarNamer.CreateCachingVarNamer();

        public FormDocument()
        {
        }

        public FormDocument(
            string documentTitle,
            string templateDocument_Path,
            string attachedDocument_DataField,
            string targetDataField,
            string enabledExprString)
        {
            this.DocumentTitle = documentTitle;
            this.TemplateDocument_Path = templateDocument_Path;
            this.AttachedDocument_DataField = attachedDocument_DataField;
            this.TargetDataField = targetDataField;
            this.EnabledExprString = enabledExprString;
        }

        /// <summary>
        /// Form_Id is not set by any constructor; this is the only place that assigns it.
        /// </summary>
        public void RegisterForeignKeys(long form_Id)
        {
            this.Form_Id = form_Id;
        }

        private Document GetTemplateDocument(string templateDocumentPath)
        {
            // The caller never gets null: a missing template raises MissingResourceException with
            // a localized message.
            var doc = DocumentTemplateHandler.FindTemplateByKey(templateDocumentPath, CurrentUserInfo);
            if (doc is null)
                throw new MissingResourceException(_("Could not find document template '{0}'.", templateDocumentPath));

            return doc;
        }

        /// <summary>
        /// The VarNamer result is either a literal boolean or the name of an environment variable.
        /// For example, "True" parses directly. "isUrgent" is looked up: a stored bool true returns
        /// true, while a missing key or a non-bool value such as the string "yes" logs an error and
        /// returns false.
        /// </summary>
        private bool IsDocumentEnabled(IReadOnlyDictionary<string, object> promotedCalculationEnvironment, long caseNodeId, string formKey)
        {
            var enabledEnvironmentVarOrBool = this.VarNamer.GetVarNameFromString(EnabledExprString, promotedCalculationEnvironment);

            if (!bool.TryParse(enabledEnvironmentVarOrBool, out var enabled))
            {
                if (!promotedCalculationEnvironment.TryGetValue(enabledEnvironmentVarOrBool, out var enabledObj))
                {
                    Logger.Error($"Error calculating Enabled expression '{this.EnabledExprString}' for document with title '{this.DocumentTitle}' from form with key '{formKey}' for casenodeid={caseNodeId}. Continue with Enabled=false.");
                    return false;
                }

                if (enabledObj is bool typedEnabled)
                {
                    return typedEnabled;
                }

                Logger.Error($"Could not calculate Enabled expression '{this.EnabledExprString}' as a boolean for document with title '{this.DocumentTitle}' from form with key '{formKey}' for casenodeid={caseNodeId}. Continue with Enabled=false.");
                return false;
            }

            return enabled;
        }

        /// <summary>
        /// Precedence is: a disabled Enabled expression returns an empty list, then a template path
        /// gives exactly one document, then a data field gives zero or more. If neither is set, an
        /// exception is thrown.
        /// </summary>
        public List<Document> GetTemplateDocuments(Lazy<IReadOnlyDictionary<string, object>> lazyPromotedCalculationEnvironment, long caseNodeId, string formKey, ExtensionRecordDTO recordDto, ExtensionRow? record = null)
        {
            // The lazy environment's Value is forced only here, so a document without an Enabled
            // expression never pays the cost of building it.
            if (EnabledExprString is not null && !IsDocumentEnabled(lazyPromotedCalculationEnvironment.Value, caseNodeId, formKey))
            {
                Logger.Info($"Enabled expression '{this.EnabledExprString}' is false so document with title '{this.DocumentTitle}' is not included from form with key '{formKey}' for casenodeid={caseNodeId}.");
                return new List<Document>();
            }

            if (!string.IsNullOrEmpty(this.TemplateDocument_Path))
            {
                var template_doc = this.GetTemplateDocument(this.TemplateDocument_Path);
                return new List<Document>() { template_doc };
            }

            if (!string.IsNullOrEmpty(this.AttachedDocument_DataField))
            {
                // The explicit record is checked first. recordDto.Record is used only when record
                // is null or lacks the field, so a value in record wins even when it is null.
                object? recordValue = null;
                bool found = false;

                if (record is not null)
                {
                    if (record.ContainsKey(this.AttachedDocument_DataField))
                    {
                        recordValue = record[this.AttachedDocument_DataField];
                        found = true;
                    }
                }

                // If the field is unknown in both sources, no document is produced; it is logged
                // at debug level rather than treated as an error.
                if (!found && !recordDto.Record.ContainsKey(this.AttachedDocument_DataField))
                {
                    Logger.Debug($"Document field '{this.AttachedDocument_DataField}' is unknown so form document '{this.DocumentTitle}' is not created.");
                    return new List<Document>();
                }

                if (!found)
                    recordValue = recordDto.Record[this.AttachedDocument_DataField];

                // A null value, a value that is not a string, and a whitespace-only string each
                // give an empty list, with a separate debug message for each case.
                if (recordValue is null)
                {
                    Logger.Debug($"Document field '{this.AttachedDocument_DataField}' has no value so form document '{this.DocumentTitle}' is not created.");
                    return new List<Document>();
                }

                if (recordValue is not string fileIdsWithCommasString)
                {
                    Logger.Debug($"Document field '{this.AttachedDocument_DataField}' is not saved as a string so form document '{this.DocumentTitle}' is not created.");
                    return new List<Document>();
                }

                if (string.IsNullOrWhiteSpace(fileIdsWithCommasString))
                {
                    Logger.Debug($"Document field '{this.AttachedDocument_DataField}' is empty so form document '{this.DocumentTitle}' is not created.");
                    return new List<Document>();
                }

                // The split does not trim, but long.TryParse accepts surrounding whitespace. "12,
                // 34,x" yields 12 and 34, while "x" is logged and skipped. Empty entries, as in
                // "12,,34", fail the parse and are skipped the same way.
                var fileIds = fileIdsWithCommasString.Split(',');

                var attachedDocs = new List<Document>();

                // Added to each per-id log line so the message shows how many ids the field held
                // in total.
                var extra = $" (that has {fileIds.Length} document id(s))";

                foreach (var fileIdString in fileIds)
                {
                    if (long.TryParse(fileIdString, out var fileId))
                    {
                        // Document administrators pass default(AccessDimensions) and other users
                        // pass null. An id the user cannot read is skipped and logged; it does not
                        // stop the loop.
                        if (!AccessHandler.AccessRightRead(
                            fileId,
                            CurrentUserInfo,
                            CurrentUserInfo.IsDocumentAdministrator ? default(AccessDimensions) : null)
                        )
                        {
                            Logger.Debug($"Document field '{this.AttachedDocument_DataField}'{extra} contains document id '{fileIdString}' but user has no access to a document with that id so this document for form document '{this.DocumentTitle}' is not created.");
                            continue;
                        }

                        attachedDocs.Add(DocHandler.GetDocumentInfo(fileId, -1, CurrentUserInfo));
                    }
                    else
                    {
                        Logger.Debug($"Document field '{this.AttachedDocument_DataField}'{extra} contains an invalid integer value '{fileIdString}' so this document for form document '{this.DocumentTitle}' is not created.");
                    }
                }

                return attachedDocs;
            }

            // Reached only when the template path and the data field are both null or empty.
            throw new InvalidOperationException("Neither Key nor DataField is specified so form document '" + this.DocumentTitle + "' is not created.");
        }

        /// <summary>
        /// Replaces the path that later calls to GetTemplateDocuments use to find the template.
        /// </summary>
        public void UpdateTemplatePath(string externalId)
        {
            this.TemplateDocument_Path = externalId;
        }
    }
}
