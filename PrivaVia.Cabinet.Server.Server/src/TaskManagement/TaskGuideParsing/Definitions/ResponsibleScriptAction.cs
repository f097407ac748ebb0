/*
 * Resolves a responsible party from encoded party and organization references and writes it to a
 * dossier or case environment. Execute asks GetPartyFromFieldRefs for the party, and that lookup
 * also fills the two display value fields. HandleError and GetAndLogErrorMsgs use those fields for
 * user-facing text, so their contents depend on whether and when Execute last ran. When no party
 * is found, Execute returns a failed result with a localized message that names the dossier or
 * case.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Assigns a responsible party to a dossier or case.
    /// </summary>
    public class ResponsibleScriptAction : ScriptActionDefinitionBase
    {
        /// <summary>
        /// Encoded references that are handed to the party lookup and written to log lines, but not
        /// to user-facing text.
        /// </summary>
        public string PartyNoEncoding { get; set; }
        public string OrganizationNoEncoding { get; set; }

        /// <summary>
        /// These are plain fields, which lets Execute pass them as out arguments; properties cannot
        /// be passed that way. A completed lookup overwrites both on every run.
        /// </summary>
        public string PartyNoDisplayValue;
        public string OrganizationNoDisplayValue;

        public ResponsibleScriptAction() : base()
        {
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };
            EsdhParty party = null;

            try
            {
                // An exception from the lookup is caught and leaves party null. It is then
                // reported through the same no-match path as a lookup that finds nothing.
                party = GetPartyFromFieldRefs(PartyNoEncoding, out PartyNoDisplayValue, OrganizationNoEncoding, out OrganizationNoDisplayValue, caseNodeId, environment);
            }
            catch
            {
            }

            if (party == null)
            {
                string title, number;
                bool isDossier;

                var dossierEnvironment = environment as DossierScriptActionEnvironment;
                if (dossierEnvironment != null)
                {
                    isDossier = true;
                    var dossier = dossierEnvironment.GetDossier();
                    title = dossier.Title;
                    number = dossier.DocumentNumber.ToString();
                }
                else
                {
                    var caseEnvironment = environment as CaseScriptActionEnvironment;
                    if (caseEnvironment != null)
                    {
                        isDossier = false;
                        title = caseEnvironment.Case.Title;
                        number = caseEnvironment.Case.F2CaseNumber;
                    }
                    else
                        return result;
                }

                return HandleError(isDossier, title, number, null);
            }

            var dEnv = environment as DossierScriptActionEnvironment;
            if (dEnv != null)
            {
                // Only reached when a party was resolved, so a previous responsible party is
                // never cleared by a failed run.
                dEnv.Responsible = party;
            }
            else
            {
                var cEnv = environment as CaseScriptActionEnvironment;
                if (cEnv != null)
                {
                    cEnv.Responsible = party;
                }
            }

            return result;
        }

        private ScriptActionResult HandleError(bool isDossier, string title, string number, Exception e)
        {
            string errorMsg;
            if (isDossier)
                errorMsg = "Unable to assign responsible party to dossier '{0}' (Id: {1}). PartyNo: {2} OrganizationNo: {3} does not match any active party.";
            else
                errorMsg = "Unable to assign responsible party to case '{0}' (case number: {1}). PartyNo: {2} OrganizationNo: {3} does not match any active party.";

            if (e != null)
                Logger.Warn(string.Format(errorMsg, title, number, PartyNoEncoding, OrganizationNoEncoding), e);
            else
                Logger.WarnFormat(errorMsg, title, number, PartyNoEncoding, OrganizationNoEncoding);

            // The log line above uses the encoded references, while the returned message uses the
            // display values filled in by the lookup.
            var msg = _(errorMsg, title, number, PartyNoDisplayValue, OrganizationNoDisplayValue);
            return new ScriptActionResult { Success = false, ErrorMsgs = new List<string> { msg } };
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            const string msg = "Assign responsible party (PartyNo: {0} OrganizationNo: {1}).";
            Logger.WarnFormat(msg, PartyNoEncoding, OrganizationNoEncoding);

            // When no lookup has filled the display value, for example before Execute has run, a
            // generic text is returned instead of one with empty placeholders.
            if(PartyNoDisplayValue == null)
            {
                return new List<string> { _("Assign responsible party.") };
            }

            return new List<string> { _(msg, PartyNoDisplayValue, OrganizationNoDisplayValue) };
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
