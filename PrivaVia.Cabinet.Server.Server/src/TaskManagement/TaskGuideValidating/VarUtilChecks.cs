/*
 * Validates task guide expressions in three steps: parse them, resolve each base identifier to a
 * type, then type-check them against an environment built from fields, predefined identifiers and
 * the guide's variables. The public checks and both delegate factories differ only in which name
 * sources they pass to the shared private Check: named variables, the variable set, dynamic
 * identifiers, fields and record scopes. CheckInput adds a field-name check for web push inputs
 * that have no expression. TryGetIdentifiersFromExpression stands apart and reports parse success
 * as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    /// <summary>
    /// The checks of a guide's expressions (visibility, data sources, inputs, properties) against
    /// the guide's fields, variants, variables and dynamic identifiers. Each problem is added to
    /// the caller's error list as text; nothing is thrown.
    /// </summary>
    public static class VarUtilChecks
    {
        /// <summary>
        /// An expression over the guide's fields and variables. Without the fields at hand, an
        /// expression that uses a name that is no variable, variant or dynamic identifier is only
        /// checked to parse.
        /// </summary>
        public static void CheckTaskManagementVar(this VarUtil varUtil, string expr, Func<string> varNamer, string type, string element,
            Dictionary<string, VariableBaseDefinition> distinctNamedVars, TypesDefinition recordTypes, HashSet<VariableDefinition> variables,
            List<DynamicIdentifierDefinition> dynamicIdentifiers, string guideKey, List<string> recordScopes = null, List<string> errors = null,
            InfoFieldsDefinition fieldDefinitions = null)
        {
            // When errors is left null, Check collects problems in a list of its own that the
            // caller never sees.
            Check(varUtil, expr, type, element, distinctNamedVars, recordTypes, variables, dynamicIdentifiers, guideKey, fieldDefinitions, recordScopes, errors);
        }

        /// <summary>
        /// An expression that decides what is shown (Visible, DataSource, DaysToExpire, ...). Hidden
        /// (anonymous) variables are left out of the names it may use when igonoreHiddenVariables is
        /// set.
        /// </summary>
        public static void CheckTaskManagementDisplayVar(this VarUtil varUtil, string expr, Func<string> varNamer, bool igonoreHiddenVariables,
            bool isWritableContext, string expectedReturnType, string element, Dictionary<string, VariableBaseDefinition> distinctNamedVars,
            TypesDefinition recordTypes, HashSet<VariableDefinition> variables, List<DynamicIdentifierDefinition> dynamicIdentifiers, string guideKey,
            InfoFieldsDefinition fieldDefinitions, List<string> recordScopes, List<string> errors)
        {
            // With igonoreHiddenVariables set, a name found only in variables stays unresolved and
            // counts as unknown.
            Check(varUtil, expr, expectedReturnType, element, distinctNamedVars, recordTypes, igonoreHiddenVariables ? null : variables,
                dynamicIdentifiers, guideKey, fieldDefinitions, recordScopes, errors);
        }

        /// <summary>
        /// An expression over the fields, the guide's variables and dynamic identifiers, without its
        /// named variants and variables.
        /// </summary>
        public static void CheckTaskManagementExpression(this VarUtil varUtil, string expr, Func<string> varNamer, string type, string element,
            TypesDefinition recordTypes, HashSet<VariableDefinition> variables, List<DynamicIdentifierDefinition> dynamicIdentifiers, string guideKey,
            InfoFieldsDefinition fieldDefinitions, List<string> recordScopes, List<string> errors)
        {
            // Record-scoped variables still resolve through recordTypes when recordScopes is
            // given; only the guide-level named set is left out.
            Check(varUtil, expr, type, element, null, recordTypes, variables, dynamicIdentifiers, guideKey, fieldDefinitions, recordScopes, errors);
        }

        /// <summary>
        /// A web push input: its expression must be valid, and an input without expression or text
        /// must name a known field or variable.
        /// </summary>
        public static void CheckInput(this VarUtil varUtil, ExternalRequestInputDefinition input, CheckArgs args, string recordScope, string where)
        {
            // The input is checked in at most one record scope; a null recordScope means the
            // global scope only.
            var scopes = recordScope == null ? new List<string>() : new List<string> { recordScope };
            var errors = new List<string>();
            // An expression takes precedence over Text and FieldName, and with no expected type it
            // is only inferred. Otherwise a Text input or an empty FieldName passes, and any other
            // FieldName must be a guide field or variable name or a member of the scope's record
            // type.
            if (input.Expression != null)
                Check(varUtil, input.Expression, null, $"Input '{input.ServiceParameter}' in {where}", args.DistinctNamedVars, args.RecordTypes,
                    args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, scopes, errors);
            else if (input.Text == null && !string.IsNullOrEmpty(input.FieldName) && !args.FieldAndVariableNames.Contains(input.FieldName)
                     && !(recordScope != null && args.FieldDefinitions?.GetRecordType(recordScope)?.Members?.Any(m => m.Name == input.FieldName) == true))
                errors.Add($"Input '{input.ServiceParameter}' in {where} uses the unknown field '{input.FieldName}' in guide '{args.GuideKey}'.");
            CheckError.AddErrors(args.Errors, errors);
        }

        public static Action<CheckVarArgs> CreateCheckVarDelegate(this VarUtil varUtil, CheckArgs args)
        {
            // Reads args at each call, copies the caller's record scopes into a new list and uses
            // the last of them as the scope.
            return a => Check(varUtil, a.Expr, a.Type, a.Element, args.DistinctNamedVars, args.RecordTypes, args.Variables,
                args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, a.RecordScopes?.ToList(), a.Errors);
        }

        public static CheckExpressionDelegate CreateCheckExpressionDelegate(this VarUtil varUtil, CheckArgs args)
        {
            // Like CheckTaskManagementExpression, this leaves out the guide-level named variables;
            // dynamic identifiers come from args.Variants only when Variants is set.
            return (expr, isVariant, type, element, recordScopes, errors) => Check(varUtil, expr, type, element, null, args.RecordTypes,
                args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, recordScopes, errors);
        }

        /// <summary>
        /// False when the expression does not parse; recordScope null is the guide's global scope.
        /// </summary>
        public static bool TryGetIdentifiersFromExpression(this VarUtil varUtil, string expr, HashSet<IdentifierReference> identifiers, ITaskGuideEnvironment env, string recordScope)
        {
            // Only ApplicationException becomes false; any other exception from parsing or from
            // env.GetCaseReferences propagates.
            try
            {
                varUtil.GetIdentifiersFromExpression(expr, identifiers, env.GetCaseReferences(recordScope));
                return true;
            }
            catch (ApplicationException)
            {
                return false;
            }
        }

        /// <summary>
        /// An error at any step skips the steps after it.
        /// </summary>
        private static void Check(VarUtil varUtil, string expr, string type, string element, Dictionary<string, VariableBaseDefinition> namedVars,
            TypesDefinition recordTypes, HashSet<VariableDefinition> variables, List<DynamicIdentifierDefinition> dynamicIdentifiers, string guideKey,
            InfoFieldsDefinition fieldDefinitions, List<string> recordScopes, List<string> errors)
        {
            // A null, empty or whitespace expression counts as absent and produces no error.
            if (string.IsNullOrWhiteSpace(expr)) return;
            errors ??= new List<string>();
            var where = $"{element} in guide '{guideKey}'";
            List<string> names;
            try
            {
                names = varUtil.FindBaseIdentifiers(expr).ToList();
            }
            catch (ApplicationException e)
            {
                errors.Add($"Error in {where}: {e.Message}");
                return;
            }

            // Builds a fresh declaration set per call, so names declared for one expression never
            // carry over to the next.
            IIdentifierDeclarations declarations = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly);
            if (fieldDefinitions != null)
                TaskGuideEnvironment.InitializeEnvironment(fieldDefinitions, declarations, null);
            PredefinedEnvironmentFactory.DeclareIdentifiers(declarations);
            // Only the last record scope counts; for example, scopes ["Order", "Line"] check
            // against Line's variables and members.
            var scope = recordScopes?.LastOrDefault();
            // Scoped variables come from the record definition that extends the scope; with no
            // such record, or no scope, none are used.
            var scopedVars = scope == null ? null : recordTypes?.Records?.FirstOrDefault(r => r.Extends == scope)?.DistinctNamedVars;

            var unknown = new List<string>();
            // Names already declared, or that are declared type names, need no resolving; a
            // repeated name is handled once.
            foreach (var name in names.Distinct().Where(n => !declarations.IsIdentifier(n) && !declarations.IsDeclaredTypeName(n)))
            {
                // The first source that knows the name gives its type, in this order: field,
                // dynamic identifier (always string), the scope's variables, the guide's named
                // variables, then the variable set. A name that is both a field and a variable
                // takes the field's type.
                var typeName = fieldDefinitions?.FieldLookup[name]?.Type
                               ?? (dynamicIdentifiers?.Any(d => d?.Name == name) == true ? "string" : null)
                               ?? GetVar(scopedVars, name)?.GetVarType()
                               ?? GetVar(namedVars, name)?.GetVarType()
                               ?? variables?.FirstOrDefault(v => v.Name == name)?.GetVarType();
                // If DeclareProperty skips the type as unsupported it returns null, so the name
                // falls through to the checks below and may end up unknown.
                if (typeName != null && declarations.DeclareProperty(name, typeName, skipUnSupportedTypes: true) != null) continue;
                if (scope != null && fieldDefinitions?.GetRecordType(scope)?.Members?.Any(m => m.Name == name) == true) continue;
                // Parent and Counter are accepted by name without any declaration.
                if (name == "Parent" || name == "Counter") continue;
                unknown.Add(name);
            }

            // Any unknown name ends the check before typing, since the expression cannot be typed
            // without it.
            if (unknown.Any())
            {
                // Without the fields, a name may still be a field, so only the parse is checked.
                if (fieldDefinitions != null)
                    unknown.ForEach(n => errors.Add($"The identifier '{n}' used in {where} is unknown. It should be the name of a field, a dynamic identifier, a variant or a variable."));
                return;
            }

            try
            {
                IIdentifierResolver environment = declarations;
                // The record scope applies only when it is a declared record type; otherwise the
                // expression is typed in the global environment.
                if (scope != null && declarations.IsRecordType(scope))
                    environment = VarUtil.InRecordScope(declarations, scope);
                // Without an expected type, inference only proves that the expression has some
                // consistent type.
                if (type == null)
                    varUtil.InferExpressionType(expr, environment, null);
                else
                    varUtil.VerifyExpressionType(type, expr, environment, TaskManagementReferenceTypes.CaseOnly, null, where);
            }
            catch (Exception e) when (e is EvaluationException || e is ApplicationException)
            {
                // Only evaluation and application errors become messages; other exceptions reach
                // the caller.
                errors.Add($"Error in {where}: {e.Message}");
            }
        }

        private static VariableBaseDefinition GetVar(Dictionary<string, VariableBaseDefinition> vars, string name)
        {
            // A missing dictionary or key gives null, so the type chain in Check moves on to the
            // next source.
            return vars != null && vars.TryGetValue(name, out var v) ? v : null;
        }
    }
}
