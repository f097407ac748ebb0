/*
 * Holds the digital mail send settings: a nested mail type definition plus two expressions,
 * SendAsMandatory and IsReplyable. Each of the three public methods forwards to the mail type
 * first and then handles the two expressions. As a result, display references, referenced fields
 * and check errors from all three parts end up in the caller's collections.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DigitalMailV3SendViaDefinition
    {
        /// <summary>
        /// This is optional; when it is absent, the methods below skip it through null checks.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public DigitalMailV3MailTypeDefinition MailType { get; set; }

        /// <summary>
        /// Both this and IsReplyable are expression strings that Check requires to evaluate to
        /// bool.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public string SendAsMandatory { get; set; }
        [System.Xml.Serialization.XmlElement]
        public string IsReplyable { get; set; }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, String>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var results = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, String>>();
            if (MailType != null)
                results = results.Concat(MailType.GetDisplayVarReferences(args));
            // The pairs created for these two expressions are added to the results along with the
            // mail type's references.
            if (SendAsMandatory != null)
                results = results.Concat(new[] { args.CreateDisplayPair(SendAsMandatory) });
            if (IsReplyable != null)
                results = results.Concat(new[] { args.CreateDisplayPair(IsReplyable) });
            return results;
        }

        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil,
            HashSet<FieldReference> fields)
        {
            // Fields from all three expressions are added to the same caller-owned set.
            MailType?.GetReferencedFields(env, dataSource, varUtil, fields);
            if (SendAsMandatory != null)
                GetReferencedFieldsHelper.GetReferencedFields(SendAsMandatory, env, dataSource, varUtil, fields);
            if (IsReplyable != null)
                GetReferencedFieldsHelper.GetReferencedFields(IsReplyable, env, dataSource, varUtil, fields);
        }

        public void Check(CheckArgs args)
        {
            // The mail type reports its own errors directly to args.Errors before the errors of
            // the two expressions below are added.
            MailType?.Check(args);
            var varUtil = args.VarUtil;
            // Both expressions are checked in the same scope: the current record scope's name, or
            // an empty list when there is none.
            var scope = args.RecordScope != null ? new List<string> { args.RecordScope.Name } : new List<string>();
            var errorsForCaller = new List<string>();
            if (SendAsMandatory !=null)
                varUtil.CheckTaskManagementDisplayVar(SendAsMandatory, CheckVarArgs.StandardVarNamer, igonoreHiddenVariables: false, isWritableContext: true,  expectedReturnType: "bool", "SendAsMandatory", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, scope, errorsForCaller);
            // Errors for this expression are labelled Replyability rather than by the property
            // name.
            if (IsReplyable != null)
                varUtil.CheckTaskManagementDisplayVar(IsReplyable, CheckVarArgs.StandardVarNamer, igonoreHiddenVariables: false, isWritableContext: true, expectedReturnType: "bool", "Replyability", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, scope, errorsForCaller);
            CheckError.AddErrors(args.Errors, errorsForCaller);
        }
    }
}
