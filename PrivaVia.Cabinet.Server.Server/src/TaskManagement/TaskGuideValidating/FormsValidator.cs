/*
 * Checks parsed form definitions for duplicate form keys and for document entries whose references
 * are inconsistent, and returns the problems as message/file pairs or throws them as one
 * ParserException. Validate runs the duplicate-key check and then the document check, each of
 * which builds its own error list. Document template keys are looked up through the resolved
 * ITaskGuideDBValidator, and the result is kept in two static sets shared by every instance and
 * guarded by one lock. A missing template is only logged as a warning. Both sets are cleared
 * whenever DocumentTemplateService raises TemplateDocumentChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    public class FormsValidator : BaseValidator
    {
        /// <summary>
        /// Warnings are written under the logger named for TaskGuideParser, not for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideParser));
        /// <summary>
        /// Document keys already confirmed to exist, so the database is asked about each key at
        /// most once until the cache is invalidated.
        /// </summary>
        private static readonly HashSet<string> TemplateCache = new HashSet<string>();
        /// <summary>
        /// Document keys that were missing or whose lookup threw; these are also skipped on later
        /// checks, so their warning is logged only once per invalidation.
        /// </summary>
        private static readonly HashSet<string> TemplateNotFoundCache = new HashSet<string>();
        private static readonly object CacheLocker = new object();

        /// <summary>
        /// Resolved from the container on every access rather than stored.
        /// </summary>
        private static ITaskGuideDBValidator TaskGuideDBValidator => ObjectContainer.PrivaViaInstance.Resolve<ITaskGuideDBValidator>();

        /// <summary>
        /// Runs once for the type, so the invalidation handler is subscribed a single time however
        /// many validators are created.
        /// </summary>
        static FormsValidator()
        {
            // Hook an event handler so that our cache can be invalidated when a template changes
            DocumentTemplateService.TemplateDocumentChanged += InvalidateTemplateCache;
        }

        public FormsValidator() : base()
        {
            TaskGuideDir = null;
        }

        public FormsValidator( string taskGuideDir )
        {
            TaskGuideDir = taskGuideDir;
        }


        /// <summary>
        /// Duplicate-key errors share one message across files, so Distinct collapses them: key "A"
        /// in x.xml and y.xml gives two Error entries but a single line in the exception text.
        /// </summary>
        public List<Error> Validate( FormsDefinition forms, InfoFieldsDefinition infoFields, bool throwOnException )
        {
            List<Error> errors = new List<Error>();
            errors.AddRange( CheckDuplicateFormKey( forms ) );
            errors.AddRange( CheckDocumentsExists( forms, infoFields ) );

            if ( throwOnException && errors.Any() )
                throw new ParserException(string.Join( "\n", errors.Select( e => e.Message ).Distinct() ));

            return errors;
        }


        /// <summary>
        /// Groups forms by Key across all files and reports only groups with more than one form.
        /// </summary>
        private List<Error> CheckDuplicateFormKey( FormsDefinition forms )
        {
            List<Error> errors = new List<Error>();

            // Search for duplicated Keys for the forms
            foreach ( IGrouping<string, FormDefinition> group in forms.Forms.GroupBy( f => f.Key ).Where( g => g.Count() > 1 ) )
            {
                // Example: key "A" defined twice in x.xml gives one file name and the singular
                // message; once in x.xml and once in y.xml gives the plural message listing
                // 'x.xml', 'y.xml'.
                var fileNames = group.Select( df => df.FileName ).Distinct();
                string message = fileNames.Count() == 1
                    ? $"The Key attribute for the Form '{group.First().Key}' is duplicated in the fields XML file '{fileNames.First()}'"
                    : $"The Key attribute for the Form '{group.First().Key}' is duplicated in the fields XML files {string.Join( ", ", fileNames.Select( f => $"'{f}'" ) )}";

                // One error per distinct file, so each file involved is flagged with the same
                // message.
                foreach ( string fileName in fileNames )
                    errors.Add( new Error { Message = message, Filename = fileName } );
            }

            return errors;
        }


        /// <summary>
        /// Each document must set exactly one of DocumentKey or SourceDataField; which one is set
        /// decides the further checks.
        /// </summary>
        private List<Error> CheckDocumentsExists( FormsDefinition forms, InfoFieldsDefinition infoFields )
        {
            List<Error> errors = new List<Error>();

            // Check each document/database references
            foreach ( FormDefinition form in forms.Forms )
            {
                string message;

                // A form with a null Documents list is treated as having no documents.
                foreach ( FormDocumentDefinition doc in form.Documents ?? Enumerable.Empty<FormDocumentDefinition>() )
                {
                    // Of the four branches, only the two-set and none-set cases always add an
                    // error; the DocumentKey branch only logs a missing template and adds nothing
                    // to this list.
                    if ( !string.IsNullOrEmpty( doc.DocumentKey ) && !string.IsNullOrEmpty( doc.SourceDataField ) )
                    {
                        message = $"The document '{doc.Title}' for the form '{form.Key}' has both Key ('{doc.DocumentKey}') and SourceDataField ('{doc.SourceDataField}') defined simultaneously - use only one of them.";
                        errors.Add( new Error { Message = message, Filename = form.FileName } );
                    }
                    else if ( string.IsNullOrEmpty( doc.DocumentKey ) && string.IsNullOrEmpty( doc.SourceDataField ) )
                    {
                        message = $"The document '{doc.Title}' for the form '{form.Key}' has neither Key nor SourceDataField defined.";
                        errors.Add( new Error { Message = message, Filename = form.FileName } );
                    }
                    else if ( !string.IsNullOrEmpty( doc.DocumentKey ) )
                    {
                        // Check document exists
                        CheckDocumentTemplateKey( form.Key, form.FileName, doc.DocumentKey );
                    }
                    else
                    {
                        // Check data field belongs to RecordType
                        if ( !string.IsNullOrEmpty( doc.RecordType ) )
                        {
                            // Reached only when SourceDataField is set and RecordType is
                            // non-empty; without a RecordType the data fields are not checked at
                            // all.
                            RecordTypeDefinition recordType = infoFields.GetRecordType( doc.RecordType );
                            if ( recordType is null )
                            {
                                message = $"The document '{doc.Title}' for the form '{form.Key}' refers to a RecordType '{doc.RecordType}', that is not declared.";
                                errors.Add( new Error { Message = message, Filename = form.FileName } );
                            }

                            // Also check source/target data field exists in RT - but not if it was maybe a global field
                            else
                            {
                                // The source field passes if it is a member of the record type or
                                // a key in the global FieldLookup.
                                if ( !recordType.Members.Any( m => m.Name == doc.SourceDataField ) && !infoFields.FieldLookup.ContainsKey( doc.SourceDataField ) )
                                {
                                    message = $"The document '{doc.Title}' for the form '{form.Key}' refers to a SourceDataField ('{doc.SourceDataField}') that does not exist in RecordType '{doc.RecordType}' or as a global field";
                                    errors.Add( new Error { Message = message, Filename = form.FileName } );
                                }

                                // TargetDataField is optional, but when given it must be a member
                                // of the record type itself; global fields do not count here.
                                if ( !string.IsNullOrEmpty( doc.TargetDataField ) && !recordType.Members.Any( m => m.Name == doc.TargetDataField ) )
                                {
                                    message = $"The document '{doc.Title}' for the form '{form.Key}' refers to a TargetDataField ('{doc.TargetDataField}') that does not exist in RecordType '{doc.RecordType}'";
                                    errors.Add( new Error { Message = message, Filename = form.FileName } );
                                }
                            }
                        }
                    }
                }
            }

            return errors;
        }


        /// <summary>
        /// The whole lookup, including the database call, runs inside the lock, so concurrent
        /// validations check templates one at a time and never query the same key twice.
        /// </summary>
        private void CheckDocumentTemplateKey( string formKey, string formFileName, string documentKey )
        {

            lock ( CacheLocker )
            {
                if ( TemplateCache.Contains( documentKey ) )

                    // Document template exists
                    return;

                if ( TemplateNotFoundCache.Contains( documentKey ) )

                    // Document template does not exist
                    return;

                try
                {
                    // Reports a missing template as a warning instead of an error, then records
                    // the key as not found.
                    if ( !TaskGuideDBValidator.DocumentTemplateExsists( documentKey ) )
                    {
                        string message = $"The document referred to in the DocumentKey element '{documentKey}' for the form '{formKey}' in the fields XML file '{formFileName},' does not exist or is unavailable.";
                        Logger.Warn( message );

                        // Note: this obviously doesn't cause a validation error right now, but it is too likely
                        // to break existing task guides if it was
                        TemplateNotFoundCache.Add( documentKey );
                    }
                    else
                    {
                        TemplateCache.Add( documentKey );
                    }
                }
                catch ( Exception e )
                {
                    // A failed lookup is cached as not found, so the key is not retried until the
                    // next template change clears the caches.
                    Logger.Warn( $"Failed to check existence of document template '{documentKey}': {e.Message}" );
                    TemplateNotFoundCache.Add( documentKey );
                }
            }
        }


        /// <summary>
        /// Handler for TemplateDocumentChanged; clearing both sets makes the next validation query
        /// every key again.
        /// </summary>
        private static void InvalidateTemplateCache( object sender, EventArgs e )
        {
            lock ( CacheLocker )
            {
                TemplateCache.Clear();
                TemplateNotFoundCache.Clear();
            }
        }


        /// <summary>
        /// One validation problem, paired with the fields XML file it was found in.
        /// </summary>
        public class Error
        {
            public string Message { get; set; }
            public string Filename { get; set; }
        }
    }
}
