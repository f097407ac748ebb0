/*
 * Carries an access type read from the Value attribute of a task guide action and, when run
 * against a dossier, stores it on the dossier environment for later use. Runs against any other
 * environment change nothing, and the result always reports success.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class AccessDefinition : ScriptAction
    {
        [XmlIgnore]
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(AccessDefinition));

        [XmlIgnore]
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [XmlAttribute("Value")]
        public F2Dossier.AccessTypes Access { get; set; }

        /// <summary>
        /// Case environments are ignored, and there is no failure path, so the returned error list
        /// is always empty.
        /// </summary>
        public ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                dossierEnvironment.Access = Access;
            }

            return result;
        }

        public List<string> GetAndLogErrorMsgs()
        {
            const string msg = "Set access to '{0}'.";
            Logger.WarnFormat(msg, Access);
            return new List<string> { _(msg, _(Access.ToString())) };
        }
    }
}
