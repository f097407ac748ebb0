/*
 * Applies a SendVia element of a related-item action to a dossier. Execute records the chosen
 * channel on the DossierScriptActionEnvironment, plus the settings for DigitalMailV3 or
 * OutputManager. DigitalMailV3 options may be expressions, which are looked up as variables in the
 * case's calculation environment. That environment is built lazily, so none is created when no
 * expression is given. Check combines the inherited SendVia validation with the dossier-only rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SendViaRelatedItemActionDefintion : SendViaDefinition, ScriptAction
    {
        protected static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Runs the inherited Check(args) first, then adds the dossier-context error; the unbraced
        /// if covers only the Add call.
        /// </summary>
        public void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            Check(args);
            if (!isDossierContext)
            
                args.Errors.Add(new CheckError("Related item actions with element <Send/> can only be done on dossiers. Location: " + hereItIs + "."));

            
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it only through ScriptAction.
        /// </summary>
        ScriptActionResult ScriptAction.Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            if (environment is DossierScriptActionEnvironment dEnv)
            {
                // The channel follows GetSendViaType's order, but the branches below test
                // DigitalMailV3 and OutputManager directly. With EMail and DigitalMailV3 both
                // present, SendVia is Email while the DigitalMailV3 settings are still stored.
                dEnv.SendVia = GetSendViaType();
                if(DigitalMailV3 != null)
                {
                    // Every lookup below shares both lazies, so the calculation environment and
                    // namer are created at most once, and only when some expression is non-empty.
                    var varCalcEnvironment = new Lazy<IReadOnlyDictionary<string, object>>(() => dEnv.CreateCalculationEnvironment(caseNodeId).GetPromotedCalculationEnvironment(dEnv.GetRecordScope(), false));
                    var varNamer = new Lazy<VarNamer>(() => VarNamer.CreateCachingVarNamer());

                    dEnv.DigitalMailV3SendAsMandatory = TryGetObjectFromScope<bool?>(DigitalMailV3.SendAsMandatory, varCalcEnvironment, varNamer);
                    var isReplyable = TryGetObjectFromScope<bool?>(DigitalMailV3.IsReplyable, varCalcEnvironment, varNamer);
                    // Maps true to IsReplyable and false to IsNotReplyable; a missing or
                    // non-boolean value gives null.
                    dEnv.DigitalMailV3IsReplyable = isReplyable.HasValue ? isReplyable.Value ? Replyability.IsReplyable : Replyability.IsNotReplyable : null;
                    if (DigitalMailV3.MailType != null)
                    {
                        if (DigitalMailV3.MailType.EvaluationType == DigitalMailV3MailTypeEvaluationType.Text)
                        {
                            if (DigitalMailV3.MailType.TryGetFromText(out var result))
                                dEnv.DigitalMailV3MailType = result;
                        }
                        else
                        {
                            var parsed = TryGetObjectFromScope<string>(DigitalMailV3.MailType.Expr, varCalcEnvironment, varNamer);
                            // This Enum.TryParse overload is case-sensitive. An unknown name or a
                            // missing variable leaves the mail type unchanged.
                            if(parsed != null && Enum.TryParse<DigitalMailV3MailTypeEnum>(parsed,out var result) )
                                dEnv.DigitalMailV3MailType = result;
                        }
                    }
                }
                else if (OutputManager != null)
                {
                    // Only values whose attribute was given are copied; OutputManager is not read
                    // when DigitalMailV3 is present.
                    if (OutputManager.PostalTypeSpecified)
                        dEnv.OutputManagerPostalType = OutputManager.PostalType;
                    if (OutputManager.ChannelSpecified)
                        dEnv.OutputManagerChannel = OutputManager.Channel;
                }
            }

            return new ScriptActionResult
            {
                Success = true,
                ErrorMsgs = []
            };
        }

        List<string> ScriptAction.GetAndLogErrorMsgs()
        {
            return _("Unable to set mail send settings on dossier.").AsSingleton().ToList();
        }

        /// <summary>
        /// Resolves the expression to a variable name through the namer, then returns that
        /// variable's value only if it is a T. Empty expressions, unknown names and values of other
        /// types all give default(T), e.g. null for bool?.
        /// </summary>
        public T TryGetObjectFromScope<T>(string expression, Lazy<IReadOnlyDictionary<string, object>> varCalcEnvironment, Lazy<VarNamer> varNamer)
        {
            if (expression.IsNullOrEmpty())
                return default;

            var varName = varNamer.Value.GetVarNameFromString(expression, varCalcEnvironment.Value);
            if (varCalcEnvironment.Value.TryGetValue(varName, out var obj) && obj is T tobj) 
                return tobj;
            return default;
        }

        public SendViaType GetSendViaType()
        {
            // The first match wins in this order, so Email outranks the others; with none present
            // the result is None.
            if (EMail != null)
                return SendViaType.Email;
            if (DigitalMail != null)
                return SendViaType.DigitalMail;
            if (OutputManager != null)
                return SendViaType.OutputManager;
            if (DigitalMailV3 != null)
                return SendViaType.DigitalMailV3;
            return SendViaType.None;
        }
    }
}
