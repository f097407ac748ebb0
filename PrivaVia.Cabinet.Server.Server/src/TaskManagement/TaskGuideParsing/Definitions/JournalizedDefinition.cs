/*
 * Holds a journalized flag from the Value attribute and, when run against a dossier, copies it
 * onto the dossier environment. Other environments are left untouched, and the result always
 * reports success.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    #pragma warning disable 1591

    public class JournalizedDefinition : ScriptAction
    {
        [XmlIgnore]
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(JournalizedDefinition));

        [XmlIgnore]
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [XmlAttribute("Value")]
        public bool Journalized { get; set; }

        public ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                dossierEnvironment.Journalized = Journalized;
            }

            return result;
        }
        
        public List<string> GetAndLogErrorMsgs()
        {
            // The flag selects which of the two texts is logged and returned: true gives the
            // journalize text and false the dejournalize text. No format arguments are passed.
            var msg = Journalized ? "Unable to journalize." : "Unable to dejournalize.";
            Logger.WarnFormat(msg);
            return new List<string> { _(msg) };
        }
    }
}
