/*
 * Describes the mail type of a digital mail send as read from XML, given either as a literal
 * member name (inner text or the Text element) or as an expression (the Expr element).
 * EvaluationType picks expression mode whenever Expr is present. TextOrExpression turns the value
 * into one string, and the two-argument constructor turns that string back into a definition.
 * GetDisplayVarReferences and GetReferencedFields only look at Expr, while Check gathers all its
 * errors in a local list before passing them to args.Errors.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DigitalMailV3MailTypeDefinition
    {
        [System.Xml.Serialization.XmlText]
        public string InnerText { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Text { get; set; }

        [System.Xml.Serialization.XmlElement]
        public string Expr { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public DigitalMailV3MailTypeEvaluationType EvaluationType => Expr == null ? DigitalMailV3MailTypeEvaluationType.Text : DigitalMailV3MailTypeEvaluationType.Expression;

        [System.Xml.Serialization.XmlIgnore]
        public string TextOrExpression
        {
            get
            {
                // A literal that parses is used ahead of Expr and yields the member's integer
                // value as a string, so the member with value 1 gives "1". Otherwise the result is
                // the trimmed expression, or null when neither is usable.
                if (TryGetFromText(out var mailType))
                {
                    return ((int)mailType).ToString();
                }
                else if (Expr != null)
                {
                    return Expr.Trim();
                }

                return null;
            }
        }

        public DigitalMailV3MailTypeDefinition()
        {
        }

        /// <summary>
        /// Reverses TextOrExpression: in text mode the string must be an integer, which is cast to
        /// the enum and stored as its member name in Text. A non-integer string leaves every
        /// property null.
        /// </summary>
        public DigitalMailV3MailTypeDefinition(DigitalMailV3MailTypeEvaluationType evalType, string encodedString)
        {
            if (evalType == DigitalMailV3MailTypeEvaluationType.Expression)
            {
                Expr = encodedString;
            }
            else
            {
                var canParse = int.TryParse(encodedString, out var actual);
                if (canParse)
                {
                    Text = ((DigitalMailV3MailTypeEnum)actual).ToString();
                }
            }
        }

        public bool TryGetFromText(out DigitalMailV3MailTypeEnum mailType)
        {
            mailType = default;
            // The Text element takes precedence over inner text. Blank or whitespace-only text
            // fails without calling TryParse, which leaves mailType at its default.
            var text = Text ?? InnerText;
            return string.IsNullOrWhiteSpace(text) ? false : DigitalMailV3MailTypeEnum.TryParse(text, out mailType);
        }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var results = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, String>>();
            if (EvaluationType == DigitalMailV3MailTypeEvaluationType.Expression)
                results = new[] { args.CreateDisplayPair(Expr) };
            return results;
        }

        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil,
            HashSet<FieldReference> fields)
        {
            if (EvaluationType == DigitalMailV3MailTypeEvaluationType.Expression && Expr != null)
            {
                GetReferencedFieldsHelper.GetReferencedFields(Expr, env, dataSource, varUtil, fields);
            }
        }

        public void Check(CheckArgs args)
        {
            var errorPrefix = "SendVia.DigitalMailV3.PostType";
            List<string> errorsForCaller = new List<string>();
            // Each rule adds its own message, so one definition can report several problems at
            // once, for example inner text and Expr together plus an unparseable inner text.
            if (InnerText == null && Text == null && Expr == null)
                errorsForCaller.Add(errorPrefix + ": Missing value: Use Text or Expr attributes or write the value directly as inner text.");
            if (InnerText != null && Text != null)
                errorsForCaller.Add(errorPrefix + $": Ambiguous value: Text should either be present as inner text or as Text attribute. Inner text: '{InnerText}'. Text: '{Text}'.");
            if (InnerText != null && Expr != null)
                errorsForCaller.Add(errorPrefix + $": Ambiguous value: Cannot have inner text and Expr attribute at the same time. Inner text: '{InnerText.Trim()}'. Expr: '{Expr}'.");
            if (InnerText != null && !DigitalMailV3MailTypeEnum.TryParse(InnerText, out DigitalMailV3MailTypeEnum _))
                errorsForCaller.Add(errorPrefix + $": The value '{InnerText.Trim()}' is not a valid MailType. Should be '{DigitalMailV3MailTypeEnum.AuthorityMail}' or '{DigitalMailV3MailTypeEnum.CompanyMail}'."
                );
            var varUtil = args.VarUtil;
            // The expression is checked as a writable display variable that is expected to return
            // a string, labelled MailType, within the current record scope if there is one.
            varUtil.CheckTaskManagementDisplayVar(Expr, CheckVarArgs.StandardVarNamer, igonoreHiddenVariables: false, isWritableContext: true, "string", "MailType", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, (args.RecordScope != null ? new List<string> { args.RecordScope.Name } : new List<string>()), errorsForCaller);
            CheckError.AddErrors(args.Errors, errorsForCaller);
        }
    }
}
