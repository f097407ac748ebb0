/*
 * Runs a task-guide script action that adds keywords to, or replaces the keywords of, the dossier
 * or case behind the script environment. Execute reads the node id, title and identification from
 * the environment. It starts from the node's current keywords (Add) or an empty list (Replace),
 * resolves each configured keyword path, and records any failure in the result without stopping.
 * Only when nothing failed is the list handed to the environment's Keywords property, which leaves
 * the environment to save it later. For cases, the one-keyword and mandatory-keyword settings are
 * checked first.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Xml;
using log4net;
using PrivaVia.Cabinet.Server.Server.Case;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// One Keyword element, whose Value is a keyword title path separated by '/'.
    /// </summary>
    public class KeywordDefinition
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    public class KeywordsDefinition : ScriptActionDefinitionBase
    {
        public KeywordsDefinition()
        {
            // Execute iterates this list and GetAndLogErrorMsgs reads its Count without null
            // checks, so it starts empty rather than null.
            Keywords = new List<KeywordDefinition>();
        }

        /// <summary>
        /// Add merges the configured keywords into the node's current ones; Replace starts from an
        /// empty list.
        /// </summary>
        [XmlAttribute("Action")]
        public UpdateAction Action { get; set; }

        [XmlElement("Keyword")]
        public List<KeywordDefinition> Keywords { get; set; }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            ScriptActionResult result = new ScriptActionResult()
            {
                Success = true,
                ErrorMsgs = new List<string>()
            };

            KeyWordHandler kwh = new KeyWordHandler();
            
            // The environment type alone picks the target; any other environment returns success
            // at once and changes nothing.
            bool isDossierScript = environment is DossierScriptActionEnvironment;
            bool isCaseScript = environment is CaseScriptActionEnvironment;

            DossierScriptActionEnvironment currentDossierScript = null;
            CaseScriptActionEnvironment currentCaseScript = null;

            long nodeId;
            string title;
            string identification;

            // Create keyword list
            if (isDossierScript)
            {
                currentDossierScript = environment as DossierScriptActionEnvironment;

                F2Dossier dossier = currentDossierScript.GetDossier();
                nodeId = dossier.NodeId;
                title = dossier.Title;
                // The identification only appears in messages: the document number for a dossier,
                // the case number for a case.
                identification = dossier.DocumentNumber.ToString();
            }
            else if (isCaseScript)
            {
                currentCaseScript = environment as CaseScriptActionEnvironment;

                nodeId = currentCaseScript.Case.NodeId;
                title = currentCaseScript.Case.Title;
                identification = currentCaseScript.Case.F2CaseNumber;
            }
            else
            {
                return result;
            }

            List<KeyWord> keyWords = null;

            switch (Action)
            {
                case UpdateAction.Add:
                    // A null read is treated as "no keywords yet", so Add still works on a node
                    // without keywords.
                    keyWords = kwh.Read(nodeId);

                    if (keyWords == null)
                        keyWords = new List<KeyWord>();

                    break;
                case UpdateAction.Replace:
                    keyWords = new List<KeyWord>();
                    break;
            }
            
            // Add specified keywords
            foreach (KeywordDefinition keywordDef in Keywords)
            {
                try
                {
                    KeyWord keyword = kwh.GetKeywordFromTitlePath(keywordDef.Value, '/');
                    // Keywords are deduplicated by KeyWordId. With existing {5} and definitions
                    // that resolve to 5 and 7, the list becomes {5, 7}.
                    if (!keyWords.Exists(k => k.KeyWordId == keyword.KeyWordId))
                        keyWords.Add(keyword);
                }
                catch (ArgumentException ae)
                {
                    // A keyword that resolves but is not applicable is reported, and the loop
                    // continues so that every failing keyword gets its own message.
                    string msg = isDossierScript
                        ? "Unable to assign keyword '{0}' to dossier '{1}' (Id: {2}). Keyword is not applicable."
                        : "Unable to assign keyword '{0}' to case '{1}' (case number: {2}). Keyword is not applicable.";

                    Logger.Warn(
                        string.Format(msg,
                                      keywordDef.Value, title, identification),
                        ae);
                    result.Success = false;
                    // The log receives the untranslated template, while ErrorMsgs receives the
                    // localized text built by _.
                    result.ErrorMsgs.Add(_(msg, keywordDef.Value, title, identification));
                }
                catch (MissingResourceException mre)
                {
                    // This branch covers keyword paths that do not exist or are inactive; the
                    // handling is otherwise the same as above.
                    string msg = isDossierScript
                        ? "Unable to assign keyword '{0}' to dossier '{1}' (Id: {2}). Keyword does not exist or is inactive."
                        : "Unable to assign keyword '{0}' to case '{1}' (case number: {2}). Keyword does not exist or is inactive.";

                    Logger.Warn(
                        string.Format(msg,
                                      keywordDef.Value, title, identification),
                        mre);
                    result.Success = false;
                    result.ErrorMsgs.Add(_(msg, keywordDef.Value, title, identification));
                }
            }

            // Finally save keywords in scripting environment and let the environment decide to save them later
            if (isDossierScript)
            {
                // A single failed keyword leaves the dossier environment's keywords untouched;
                // there is no partial update.
                if (result.Success)
                    currentDossierScript.Keywords = keyWords;
            }
            else if (isCaseScript)
            {
                // Check max one KW setting
                if (keyWords != null)
                {
                    // The limit applies to the final list, which includes existing keywords under
                    // Add. One existing keyword plus one new one gives Count 2 and fails when
                    // MaxOneKeywordOnCase is set.
                    if (CaseHandler.MaxOneKeywordOnCase && keyWords.Count > 1)
                    {
                        string msg = "The case cannot have more than one keyword.";
                        Logger.Warn(msg);
                        result.Success = false;
                        result.ErrorMsgs.Add(_(msg));
                    }

                    // Replace with no Keyword elements yields an empty list, which fails here when
                    // keywords are mandatory. Both case checks can add messages in the same run.
                    if (CaseHandler.CaseKeywordMandatory && keyWords.Count == 0)
                    {
                        string msg = "The case must have a keyword.";
                        Logger.Warn(msg);
                        result.Success = false;
                        result.ErrorMsgs.Add(_(msg));
                    }
                }
                if (result.Success)
                    currentCaseScript.Keywords = keyWords;
            }

            return result;
        }

        /// <summary>
        /// Describes the intended change as logged, localized messages. An empty Keywords list
        /// reads as removing keywords; otherwise there is one message per keyword.
        /// </summary>
        public override List<string> GetAndLogErrorMsgs()
        {
            List<string> errorMsgs = new List<string>();

            if (Keywords.Count == 0)
            {
                const string msg = "Remove keywords.";
                Logger.WarnFormat(msg);
                errorMsgs.Add(_(msg));
            }
            else
            {
                foreach (var keywordDef in Keywords)
                {
                    const string msg = "Assign keyword '{0}'.";
                    Logger.WarnFormat(msg, keywordDef.Value);
                    errorMsgs.Add(_(msg, keywordDef.Value));
                }
            }

            return errorMsgs;
        }

        /// <summary>
        /// This action does nothing during task-guide checking.
        /// </summary>
        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
