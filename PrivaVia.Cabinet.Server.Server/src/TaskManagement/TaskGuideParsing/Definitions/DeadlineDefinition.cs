/*
 * Computes a new deadline for a dossier or a case from a day count and an update mode, and writes
 * it to the matching script action environment rather than to the dossier or case itself. FromNow
 * counts from the current local time, PlusExisting counts from the deadline already stored on the
 * target, and None leaves the deadline alone. When PlusExisting has no deadline to start from, the
 * action fails with a logged and localized message, and the environment deadline is not set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
#pragma warning disable 1591 // Missing summary/param/return, can not fix sofar, as it's empty
    public class DeadlineDefinition : ScriptActionDefinitionBase
    {
        [XmlAttribute("UpdateType")]
        public UpdateTypeEnum UpdateType { get; set; }

        /// <summary>
        /// Number of days to add. AddDays also accepts negative numbers, which move the deadline
        /// earlier, and zero, which keeps the base date.
        /// </summary>
        [XmlAttribute("Value")]
        public int Value { get; set; }

        /// <summary>
        /// The dossier branch is tried first. A case environment is only consulted when the
        /// environment is not a dossier one, and any other environment returns a successful empty
        /// result.
        /// </summary>
        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                switch (UpdateType)
                {
                    case UpdateTypeEnum.FromNow:
                        // Example: Value 10 gives the current local date and time plus ten days,
                        // with the time of day included.
                        dossierEnvironment.Deadline = DateTime.Now.AddDays(Value);
                        break;
                    case UpdateTypeEnum.PlusExisting:
                        // The dossier is only fetched for PlusExisting, since the other modes do
                        // not need its stored deadline.
                        var dossier = dossierEnvironment.GetDossier();

                        // Example: an existing deadline D with Value 5 becomes D plus five days.
                        // With no existing deadline nothing is assigned and the result is marked
                        // failed.
                        if (dossier.DeadLine.HasValue)
                            dossierEnvironment.Deadline = dossier.DeadLine.Value.AddDays(Value);
                        else
                        {
                            const string warnMsg = "Unable to assign new deadline {0} days relative to original deadline on dossier '{1}' (Id: {2}). Original deadline is not set.";
                            Logger.Warn(string.Format(warnMsg, Value, dossier.Title, dossier.DocumentNumber));
                            result.Success = false;
                            result.ErrorMsgs.Add(_(warnMsg, Value, dossier.Title, dossier.DocumentNumber));
                        }
                        break;
                    case UpdateTypeEnum.None:
                        break;
                }
            }
            else
            {
                var caseEnvironment = environment as CaseScriptActionEnvironment;
                if (caseEnvironment != null)
                {
                    switch (UpdateType)
                    {
                        case UpdateTypeEnum.FromNow:
                            caseEnvironment.Deadline = DateTime.Now.AddDays(Value);
                            break;
                        case UpdateTypeEnum.PlusExisting:
                            if (caseEnvironment.Case.Deadline.HasValue)
                                caseEnvironment.Deadline = caseEnvironment.Case.Deadline.Value.AddDays(Value);
                            else
                            {
                                const string warnMsg = "Unable to assign new deadline {0} days relative to original deadline on case '{1}' (case number: {2}). Original deadline is not set.";
                                Logger.Warn(string.Format(warnMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber));
                                result.Success = false;
                                result.ErrorMsgs.Add(_(warnMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber));
                            }
                            break;
                        case UpdateTypeEnum.None:
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Execute silently skips an unrecognized UpdateType, but this method throws for one. None
        /// yields an empty list with nothing logged.
        /// </summary>
        public override List<string> GetAndLogErrorMsgs()
        {
            switch (UpdateType)
            {
                case UpdateTypeEnum.FromNow:
                    const string fromNowMsg = "Assign deadline to {0} days from now.";
                    Logger.WarnFormat(fromNowMsg, Value);
                    return new List<string> { _(fromNowMsg, Value) };
                case UpdateTypeEnum.PlusExisting:
                    const string plusExistingMsg = "Assign deadline to {0} days from existing deadline.";
                    Logger.WarnFormat(plusExistingMsg, Value);
                    return new List<string> { _(plusExistingMsg, Value) };
                case UpdateTypeEnum.None:
                    return new List<string>();
                default:
                    throw new NotImplementedException(string.Format("Support for UpdateTypeEnum '{0}' is not implemented", UpdateType));
            }
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
