/*
 * Specializes the model expression generator for layout code, where identifiers get
 * caller-supplied text prefixes instead of the base class's "__Model." rule. Only the
 * name-resolution hook is replaced. All expression-node translation stays in the base class, which
 * calls GetCSharpName for property and variable identifiers. Inside a record, names local to the
 * record type, and "Parent", take the record prefix, and every other name takes the general
 * prefix.
 */
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.StringUtility;

using Expr = PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo>;

using Constant = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Constant;
using ConvertTo = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ConvertTo;
using Identifier = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Identifier;
using Invocation = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Invocation;
using Indexer = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Indexer;
using Lambda = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda;
using UnboundLambda = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.UnboundLambda;
using MemberAccess = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.MemberAccess;
using Unary = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Unary;
using Binary = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Binary;
using IfThenElse = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.IfThenElse;
using ObjectInitializer = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ObjectInitializer;
using ConstantValue = PrivaVia.F2.UIRules.Utility.ExpressionConversion.ConstantValue;

using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using BaseType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    internal class CSharpLayoutExpressionGenerator : CSharpModelExpressionGenerator
    {
        protected string IdentifierPrefix { get; set; }
        protected string RecordIdentifierPrefix { get; set; }

        public CSharpLayoutExpressionGenerator(IExtensionIdentifierInfo identifierInfo, RecordType recordType = null, string identifierPrefix = "", string recordIdentifierPrefix = "", string modelClassName = "")
            : base(identifierInfo, recordType, modelClassName)
        {
            IdentifierPrefix = identifierPrefix;
            RecordIdentifierPrefix = recordIdentifierPrefix;
        }

        protected override string GetCSharpName(string id, ExpressionType type, bool applyDefaultValue = true)
        {
            // This is true only in record context. "Parent" counts as record-local here, so it
            // resolves against the record prefix in the same way as the record's own properties
            // and variables.
            bool useRecordIdentifier = IsInRecord && (IdentifierInfo.IsLocalProperty(id, RecordType) || IdentifierInfo.IsLocalVariable(id, RecordType) || id == "Parent");

            var prefix = useRecordIdentifier ? RecordIdentifierPrefix : IdentifierPrefix;

            // Unlike the base implementation, this path never inserts "__Model.", so the prefixes
            // alone decide the qualifier. GetPropertyName also receives the bare id rather than a
            // prefixed one.
            var idName = GetPropertyName(id);
            if (type.BaseType == ExpressionType.TypeId.Document)
            {
                // The Documents collection always comes from the general prefix, and only the Guid
                // that scopes the lookup comes from the record side. For example, prefixes "m."
                // and "r." with id Photo give GetDocumentMeta(m.Documents, "Photo",
                // r.Record__Guid).
                if (useRecordIdentifier)
                    return "CSharpExpressionsUtility.GetDocumentMeta(" + IdentifierPrefix + "Documents, \"" + idName + "\", " + prefix + "Record__Guid)";
                return "CSharpExpressionsUtility.GetDocumentMeta(" + IdentifierPrefix + "Documents, \"" + idName + "\")";
            }

            // For example, general prefix "vm." and a non-record id Total give "vm.Total".
            return prefix + idName;
        }
    }
}
