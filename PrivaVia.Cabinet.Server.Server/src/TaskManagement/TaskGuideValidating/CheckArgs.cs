/*
 * CheckArgs is the shared context that task-guide validation checks receive. It holds the guide's
 * fields, variables, tasks, validators and search templates, and it gathers every problem it finds
 * as CheckError entries in Errors. It also keeps a stack of record-type scopes, and the top of
 * that stack decides which identifiers an expression may use. One constructor reads everything
 * from an ITaskGuideEnvironment. The other takes explicit values and fills the remaining
 * collections with empty defaults. The environment constructor never assigns Errors, so a caller
 * must set Errors before any check method adds to it.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Collections;
using PrivaVia.Comparison;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.TaskScriptsDefinition;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    public abstract class BaseValidator
    {
        internal string TaskGuideDir;
    }

    public class CheckArgs
    {
        public VarUtil VarUtil;
        public InfoFieldsDefinition FieldDefinitions;
        public bool Localize;
        public string GuideKey;
        public string ProcessTitle;
        public TypesDefinition RecordTypes;
        public HashSet<VariableDefinition> Variables;
        public VariantsDefinition Variants;
        public List<ActionTaskBaseActionDefinition> GlobalActions;
        public List<InlineValidatorDefinition> AnonymousValidators;
        public List<InlineValidatorDefinition> NamedValidators;
        public TaskScriptsDefinition Scripts;
        public List<F2ScriptDefinition> F2Scripts { get; } = new List<F2ScriptDefinition>();
        public List<FormDefinition> Forms;
        /// <summary>
        /// Indicates whether global guide switch transfers should be allowed in validation.
        /// </summary>
        public bool EnableGuideSwitchTransfer;
        /// <summary>
        /// Holds the scopes pushed by PushCheckScope, and RecordScope always mirrors its top entry.
        /// A null entry stands for the global scope, so it can sit on the stack above a record
        /// scope.
        /// </summary>
        private Stack<RecordTypeDefinition> CheckScopes = new Stack<RecordTypeDefinition>();

        public BinaryStackHashSet<String> CaseReferences
        {
            get
            {
                // Builds a new set on every read, starting from the global case fields. Repeated
                // reads inside a loop rebuild it each time.
                var references = new BinaryStackHashSet<String>(FieldDefinitions?.GlobalCaseFields);
                // In a record scope, the case fields of that record type are layered over the
                // global set, which is passed in as the second argument. The record type's name
                // must be a key in RecordCaseFields when that dictionary is present.
                if (RecordScope != null)
                    references = new BinaryStackHashSet<string>(FieldDefinitions?.RecordCaseFields?[RecordScope.Name], references);

                return references;
            }
        }

        public RecordTypeDefinition RecordScope { get; protected set; }

        /// <summary>
        /// Liste mit allen verwendeten Feldern zwecks Dupletten-Check.
        /// </summary>
        public HashSet<string> DisplayFields { get; set; }

        /// <summary>
        /// Liste mit allen verwendeten Variablen zwecks Basis-Check.
        /// </summary>
        public Dictionary<string, VariableBaseDefinition> DistinctNamedVars { get; set; }

        /// <summary>
        /// Tasks/Actions können im Formular verwendet werden. SNR ist erlaubt, die fand ich nicht in meinen Keys.
        /// </summary>
        public HashSet<string> FoundItemKeys { get; set; }

        /// <summary>
        /// Der gesuchte Dateipfad für externe Textdateien. Null wenn nicht gesucht werden soll.
        /// </summary>
        public string ExternalTextPath { get; set; }

        public List<CheckError> Errors { get; set; }

        public HashSet<string> FieldNames { get; protected set; }
        public Dictionary<string, VariableDefinition> VariableLookup { get; protected set; }
        public HashSet<string> FieldAndVariableNames { get; protected set; }

        public List<TaskDefinition> Tasks;

        public ILookup<string, TaskGuideSearchTemplateDefinition> SearchTemplates { get; }

        /// <summary>
        /// Leaves Errors, DistinctNamedVars, FoundItemKeys and ExternalTextPath unset, so callers
        /// must assign them before use.
        /// </summary>
        public CheckArgs( ITaskGuideEnvironment env )
        {
            FieldDefinitions = env.AllInfoFields;
            VarUtil = env.Guide.VarUtil;
            Localize = env.Guide.Localize;
            GuideKey = env.Guide.Key;
            Forms = env.Forms.Forms;
            ProcessTitle = env.Guide.Process.Title;
            RecordTypes = env.Guide.Types;
            Variables = env.Guide.PrivateAnonymousVariables;
            Variants = env.Guide.Variants;
            GlobalActions = env.Guide.Actions.DefaultEmpty().ToList();
            Scripts = env.Guide.Scripts;
            AnonymousValidators = env.Guide.AnonymousValidators;
            NamedValidators = env.Guide.NamedValidators;
            EnableGuideSwitchTransfer = true;

            // Flattens the tasks of all processes into one list copy, which lets checks add or
            // remove tasks while other code enumerates the source.
            Tasks = env.Guide.Process.Processes
                .SelectMany( p => p.Tasks )
                .ToList(); // to be able to modify the collection during enumeration
            FieldNames = FieldDefinitions?.Fields?.Select( f => f.Name ).ToHashSet() ?? new HashSet<string>();
            // Keeps only the first variable of each name, because ToDictionary throws on a
            // duplicate key. If two variables are both named X, only the first of them enters the
            // lookup.
            VariableLookup = env.Guide.Variables?.VariableItems?.Distinct<VariableDefinition>( EqualityComparers.FromValueSelector<VariableDefinition>( v => v.Name ) )
                .ToDictionary( v => v.Name ) ?? new Dictionary<string, VariableDefinition>();
            FieldAndVariableNames = new HashSet<string>( FieldNames );
            FieldAndVariableNames.AddRange( VariableLookup.Keys );

            var searchTemplates = env.Guide.SearchTemplates?.SearchTemplates;
            // An ILookup indexer returns an empty sequence for a name it lacks.
            // CheckExprBaseIdentifierIsSearchTemplate relies on that to test any identifier
            // without a key check.
            SearchTemplates = searchTemplates.DefaultEmpty().ToLookup( s => s.Name );
        }

        /// <summary>
        /// Builds a context without a guide environment. Variables, validators and search templates
        /// start empty, so FieldAndVariableNames ends up holding only field names. Guide switch
        /// transfers are disabled in this mode.
        /// </summary>
        public CheckArgs(VarUtil varUtil, List<TaskDefinition> tasks, InfoFieldsDefinition fieldDefinitions, bool localize, string guideKey, string processTitle, List<CheckError> errors)
        {
            //here in the c'tor is not known translated guide path.
            VarUtil = varUtil;

            Errors = errors;
            FieldDefinitions = fieldDefinitions;
            Localize = localize;
            GuideKey = guideKey;
            ProcessTitle = processTitle;
            RecordTypes = new TypesDefinition();
            Variables = new HashSet<VariableDefinition>();
            Variants = new VariantsDefinition();
            GlobalActions = new List<ActionTaskBaseActionDefinition>();
            AnonymousValidators = new List<InlineValidatorDefinition>();
            NamedValidators = new List<InlineValidatorDefinition>();
            EnableGuideSwitchTransfer = false;
            Tasks = tasks;
            DistinctNamedVars = new Dictionary<string, VariableBaseDefinition>();
            FoundItemKeys = new HashSet<string>();
            FieldNames = FieldDefinitions?.Fields?.Select( f => f.Name ).ToHashSet() ?? new HashSet<string>();
            VariableLookup = new Dictionary<string, VariableDefinition>();
            FieldAndVariableNames = new HashSet<string>( FieldNames );
            SearchTemplates = Enumerable.Empty<TaskGuideSearchTemplateDefinition>().ToLookup( s => s.Name );
        }

        /// <summary>
        /// Runs the expression definition's own check first and turns each message into a
        /// CheckError. It then checks the identifiers of the raw expression text through the string
        /// overload.
        /// </summary>
        public void CheckExpression( ExpressionDefinition expr, string expectedType, string whereIsThis )
        {
            var exprErrors = new List<string>();
            expr.Check( whereIsThis, exprErrors, false );
            Errors.AddRange( exprErrors.Select( e => new CheckError( e ) ) );
            CheckExpression( expr.GetExpression(), expectedType, whereIsThis );
        }

        /// <summary>
        /// Only names found in FieldDefinitions.FieldLookup count as known, and in a record scope
        /// the record type's members count too. For example, inside a record with a member Amount,
        /// the name Amount passes. In the global scope the same name adds "Unknown identifier
        /// 'Amount' " followed by whereIsThis.
        /// </summary>
        public void CheckExpression( string expr, string expectedType, string whereIsThis )
        {
            try
            {
                var names = new HashSet<IdentifierReference>();
                VarUtil.GetIdentifiersFromExpression( expr, names, CaseReferences );

                foreach ( var identifier in names )
                {
                    // Both this test and the one below dereference FieldDefinitions without a null
                    // check.
                    if ( RecordScope != null &&
                        ( RecordScope.Members.Any( p => p.Name == identifier.Name ) ||
                        FieldDefinitions.FieldLookup.ContainsKey( identifier.Name ) ) )
                        continue;

                    if ( !FieldDefinitions.FieldLookup.ContainsKey( identifier.Name ) )
                        Errors.Add( new CheckError( "Unknown identifier '" + identifier.Name + "' " + whereIsThis ) );
                }
            }
            catch ( Exception e )
            {
                // Any exception from parsing or lookup becomes an error message instead of
                // stopping the validation run.
                Errors.Add( new CheckError( e.Message ) );
            }
        }

        public void CheckLocalization( string text, string whereIsThis )
        {
            // Passes the negated setting, so a missing localization is tolerated inside the
            // utility exactly when the setting does not ask for it to be strict.
            TaskGuideUtility.CheckForLocalization( text,
                GuideKey,
                Localize,
                !AppSettings.TaskGuideParsingAppSettings.ShouldThrowOnMissingLocalization,
                out string locErrorMsg,
                whereIsThis );
            // The message is recorded only when the strict setting is on and the utility actually
            // reported a problem.
            if ( locErrorMsg != null && AppSettings.TaskGuideParsingAppSettings.ShouldThrowOnMissingLocalization )
                Errors.Add( new CheckError( locErrorMsg ) );
        }

        public void PushCheckScope( RecordTypeDefinition recordType )
        {
            CheckScopes.Push( recordType );
            RecordScope = recordType;
        }

        /// <summary>
        /// Pop throws InvalidOperationException on an empty stack, so every pop needs a matching
        /// earlier push. Example: after pushing A and then null, RecordScope is null. One pop then
        /// restores A, and a second pop leaves RecordScope null.
        /// </summary>
        public void PopCheckScope()
        {
            CheckScopes.Pop();
            RecordScope = CheckScopes.Count == 0 ? null : CheckScopes.Peek();
        }

        /// <summary>
        /// Pushes a null scope, so the check sees no record scope even when it is called from
        /// inside a record scope. The previous scope returns once the check ends.
        /// </summary>
        public void CheckInGlobalScope( Action<CheckArgs> check )
        {
            CheckInScope( check, null );
        }

        public void CheckInRecordScope( Action<CheckArgs> check, RecordTypeDefinition recordScope )
        {
            CheckInScope( check, recordScope );
        }

        public void CheckExprBaseIdentifierIsSearchTemplate( string expr, string hereItIs )
        {
            // Every base identifier that names a search template adds one error of its own, so an
            // expression that uses two templates yields two errors.
            var baseIdentifiers = VarUtil.FindBaseIdentifiers( expr );

            var baseIdentifierInSearchTemplate = baseIdentifiers
                .Where( i => SearchTemplates[i].Any() );

            foreach ( var baseId in baseIdentifierInSearchTemplate )
            {
                Errors.Add( new CheckError( $"The expression '{expr}' uses the search template '{baseId}'{hereItIs}. This is not allowed." ) );
            }
        }

        private void CheckInScope( Action<CheckArgs> check, RecordTypeDefinition recordScope )
        {
            // A null check action returns without touching the scope stack.
            if ( check == null )
                return;

            // The push and the pop surround the callback, so any nested CheckIn calls made from
            // inside the check stack on top of this scope.
            PushCheckScope( recordScope );

            check( this );

            PopCheckScope();
        }
    }

    public class CheckError
    {
        public string Message { get; protected set; }

        public CheckError(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The message goes through string.Format, so literal braces in it must be doubled. A call
        /// with only a message string binds to the one-argument constructor instead and is stored
        /// unformatted.
        /// </summary>
        public CheckError(string message, params object[] args)
        {
            Message = string.Format(message, args);
        }

        /// <summary>
        /// Appends one CheckError per message, in order, to the list the caller passes in.
        /// </summary>
        public static void AddErrors(List<CheckError> errors, List<string> messages)
        {
            foreach ( var msg in messages )
                errors.Add( new CheckError( msg ) );
        }
    }
}
