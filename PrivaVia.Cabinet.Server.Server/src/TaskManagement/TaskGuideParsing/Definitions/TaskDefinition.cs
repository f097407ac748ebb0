/*
 * Forms the common base for task items in a task guide. It holds description and introduction
 * texts, an icon, three optional validation contexts and a data source, which is null unless a
 * subclass overrides DataSource. Check runs the base item check, requires a Title, and loads any
 * external files named by Description and Introduction from args.ExternalTextPath into their Text.
 * It then checks those texts and runs each present validation context in global scope. Field usage
 * and display-variable references add the data source's results to the base item's.
 * CheckFieldInAttribute and CheckRequiredField are helpers offered to subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TaskDefinition : TaskGuideItemDefinition
    {
        /// <summary>
        /// Localizer delegate named _ so that localized texts read as _("...", args); used here for
        /// the file placeholder in the merge texts.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public ExplanationDefinition Description { get; set; }

        /// <summary>
        /// Returns null without a Description, the localized "In file: '&lt;name&gt;'" placeholder
        /// when Text is blank, and Text otherwise. Check overwrites Text with the file content, so
        /// the placeholder shows only while Text is still blank, for example before Check runs or
        /// after a failed load.
        /// </summary>
        [XmlIgnore]
        public string DescriptionMergeText 
        {
            get
            {
                return Description != null ? string.IsNullOrWhiteSpace(Description.Text)
                                                 ? _("In file: '{0}'", Description.FileName)
                                                 : Description.Text : null;
            }
        }


        /// <summary>
        /// True when a Description exists with non-blank Text or a non-blank FileName; an element
        /// with neither counts as absent.
        /// </summary>
        [XmlIgnore]
        public bool HasDescription
        {
            get
            {
                return Description != null
                       && (!string.IsNullOrWhiteSpace(Description.Text) || !string.IsNullOrWhiteSpace(Description.FileName));
            }
        }

        public ExplanationDefinition Introduction { get; set; }

        /// <summary>
        /// Same rule as DescriptionMergeText, applied to Introduction.
        /// </summary>
        [XmlIgnore]
        public string IntroductionMergeText
        {
            get
            {
                return Introduction != null ? string.IsNullOrWhiteSpace(Introduction.Text)
                                                 ? _("In file: '{0}'", Introduction.FileName)
                                                 : Introduction.Text : null;
            }
        }


        /// <summary>
        /// Same rule as HasDescription, applied to Introduction.
        /// </summary>
        [XmlIgnore]
        public bool HasIntroduction
        {
            get
            {
                return Introduction != null
                       && (!string.IsNullOrWhiteSpace(Introduction.Text) || !string.IsNullOrWhiteSpace(Introduction.FileName));
            }
        }

        /// <summary>
        /// Returns null here, so every DataSource?. call in this class does nothing unless a
        /// subclass overrides this property.
        /// </summary>
        [XmlIgnore]
        public virtual DataSourceDefinition DataSource 
        {
            get { return null; }
        }

        [XmlElement("Icon")]
        public IconDefinition Icon { get; set; }

        /// <summary>
        /// Optional validation contexts; Check runs each one that is present through
        /// args.CheckInGlobalScope instead of calling it with the current args.
        /// </summary>
        public ValidationContextDefinition Complete { get; set; }
        public ValidationContextDefinition Uncomplete { get; set; }
        public ValidationContextDefinition Save { get; set; }

        public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            base.GetUsedFieldsInExpressions(fields, env);

            DataSource?.GetReferencedIdentifiers(fields, env);
        }

        /// <summary>
        /// A plain task references no form keys; subclasses may override this to report their own.
        /// </summary>
        public virtual IEnumerable<string> GetReferencedFormKeys()
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Data sources are checked through this override rather than in Check, and a task without
        /// one adds no errors.
        /// </summary>
        public override void CheckDataSources(CheckArgs args)
        {
            DataSource?.Check(args);
        }

        public override void Check(CheckArgs args)
        {
            base.Check(args);

            // A Title made only of whitespace counts as empty.
            if (String.IsNullOrWhiteSpace(Title))
                args.Errors.Add(new CheckError(String.Format("The guide XML file: '{0}' contains a task where 'Title' is empty", args.GuideKey)));

            // These must run before Description.Check and Introduction.Check, because they load the
            // file content into Description.Text and Introduction.Text, which those checks then see.
            CheckDescriptionInternal("task", args.ExternalTextPath, args.Errors);
            CheckIntroductionInternal("task", args.ExternalTextPath, args.Errors);

            // The suffix names this task's ItemKey, so any error reported by the text check can be
            // traced to the task.
            Description?.Check(args, " in 'Description' in Task with ItemKey '" + ItemKey + "'");
            Introduction?.Check(args, " in 'Introduction' in Task with ItemKey '" + ItemKey + "'");

            if (Complete != null)
                args.CheckInGlobalScope(Complete.Check);

            if (Uncomplete != null)
                args.CheckInGlobalScope(Uncomplete.Check);

            if (Save != null)
                args.CheckInGlobalScope(Save.Check);
        }

        /// <summary>
        /// Loads Description's external file into Description.Text and reports problems as
        /// CheckErrors instead of throwing. When both Text and FileName are set, an error is added,
        /// but the file still loads and replaces Text. Path.Combine joins descriptionPath and
        /// FileName, for example 'texts' and 'a.html' give 'texts\a.html' on Windows; a rooted
        /// FileName replaces descriptionPath. guideItemType only shapes the error text.
        /// </summary>
        private void CheckDescriptionInternal(string guideItemType, string descriptionPath, List<CheckError> errors)
        {
            if (Description != null)
            {
                if (!string.IsNullOrWhiteSpace(Description.Text) && Description.FileName != null)
                    errors.Add(new CheckError("Description filename and description text are both defined for the {0}: {1}",guideItemType, Title));

                if (Description.FileName != null)
                {
                    // Catch order matters: ArgumentNullException must come before its base
                    // ArgumentException, and the specific IO exceptions before the catch-all
                    // Exception, or the later handlers could never run.
                    try
                    {
                        Description.Text = File.ReadAllText(Path.Combine(descriptionPath, Description.FileName));
                    }
                    catch (ArgumentNullException ex)
                    {
                        // Path.Combine throws this when descriptionPath is null, since FileName is
                        // already known to be non-null at this point.
                        errors.Add(new CheckError("Description location for {0}: {1} set but no file name provided\r\nInner exception: {2}",guideItemType, Title, ex.Message));
                    }
                    catch (ArgumentException ex)
                    {
                        // ReadAllText raises this for an empty or otherwise invalid combined path.
                        errors.Add(new CheckError("Description location for {0}: {1} has an invalid file name\r\nInner exception: {2}",guideItemType, Title, ex.Message));
                    }
                    catch (FileNotFoundException ex)
                    {
                        errors.Add(new CheckError("File '{0}' not found for Description location for {1}: {2}\r\nInner exception: {3}",Description.FileName, guideItemType, Title, ex.Message));
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        errors.Add(new CheckError("Directory '{0}' was not found while creating Description location for {1}: {2}\r\nInner exception: {3}",descriptionPath, guideItemType, Title, ex.Message));
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new CheckError("An unexpected error occured when parsing Description location file {0} for {1} {2}\r\nInner exception: {3}",Description.FileName, guideItemType, Title, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors CheckDescriptionInternal for Introduction, with the same catch order, and also
        /// limits text loaded from the file to TaskGuideItemIntroductionMaxLength characters.
        /// </summary>
        private void CheckIntroductionInternal(string guideItemType, string introductionPath, List<CheckError> errors)
        {
            if (Introduction != null)
            {
                if (!String.IsNullOrWhiteSpace(Introduction.Text) && Introduction.FileName != null)
                    errors.Add(new CheckError("Introduction filename and introduction text are both defined for the {0}: {1}",guideItemType, Title));

                if (Introduction.FileName != null)
                {
                    try
                    {
                        Introduction.Text = File.ReadAllText(Path.Combine(introductionPath, Introduction.FileName));

                        int maximumLength = TaskManagementAppSettings.TaskGuideItemIntroductionMaxLength;
                        // Only text loaded from a file is length-checked here. With a limit of
                        // 500, a 501-character file adds one error that quotes the full text, and
                        // the text stays in Introduction.Text.
                        if (Introduction.Text.Length > maximumLength)
                        {
                            errors.Add(new CheckError("Introduction text from external file is longer than {0} characters:\r\n {1}", maximumLength, Introduction.Text));
                        }
                    }
                    catch (ArgumentNullException ex)
                    {
                        errors.Add(new CheckError("Introduction location for {0}: {1} set but no file name provided\r\nInner exception: {2}",guideItemType, Title, ex.Message));
                    }
                    catch (ArgumentException ex)
                    {
                        errors.Add(new CheckError("Introduction location for {0}: {1} has an invalid file name\r\nInner exception: {2}", guideItemType, Title, ex.Message));
                    }
                    catch (FileNotFoundException ex)
                    {
                        errors.Add(new CheckError("File '{0}' not found for Introduction location for {1}: {2}\r\nInner exception: {3}",Introduction.FileName, guideItemType, Title, ex.Message));
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        errors.Add(new CheckError("Directory '{0}' was not found while creating Introduction location for {1}: {2}\r\nInner exception: {3}", introductionPath, guideItemType, Title, ex.Message));
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new CheckError("An unexpected error occured when parsing Introduction location file {0} for {1} {2}\r\nInner exception: {3}",Introduction.FileName, guideItemType, Title, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// A null fieldName means the attribute is unset, so nothing is checked. Otherwise the name
        /// must be a field of string type, and containerPath places any error in this task's
        /// CaseInfoReceiver attribute.
        /// </summary>
        protected void CheckFieldInAttribute(string fieldName, string attribute, CheckArgs args)
        {
            if (fieldName != null)
            {
                var containerPath = "CaseInfoReceiver's " + attribute + " attribute in task '" + Title + "'";
                FieldRefDefinition.CheckIsFieldWithExpectedType(
                    fieldName, args, containerPath, ExpressionType.StringType,
                    true, true, true);
            }
        }

        /// <summary>
        /// Requires at least one of Email or CPR on the receiver, and having both passes. r itself
        /// must be non-null, since its members are read directly.
        /// </summary>
        protected void CheckRequiredField(MailCaseInfoReceiverDefinition r, List<CheckError> errors)
        {
            if(r.Email == null &&
                    r.CPR == null)
            {
                errors.Add(new CheckError("CaseInfoReceiver is missing a mandatory attribute: Either 'Email' or 'CPR' must be specified."));
            }
        }

        /// <summary>
        /// Passes the task's location text and, as the first flag, true only when HeaderLayout
        /// exists and is Editable; a missing HeaderLayout gives false.
        /// </summary>
        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            CheckExecuteOnAttributes(args, 
                "Task with ItemKey '" + ItemKey + "'",
                this.HeaderLayout != null && this.HeaderLayout.Editable, false);
        }

        /// <summary>
        /// Appends the data source's references after the base item's; Concat is deferred, so
        /// neither sequence is enumerated until the caller does so.
        /// </summary>
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> references = base.GetDisplayVarReferences(args);

            if (DataSource != null)
                references = references.Concat(DataSource.GetDisplayVarReferences(args));

            return references;
        }
    }
}
