/*
 * Sends a navigation request for the dossier behind a task guide run, built from a fixed path
 * prefix and the configured ItemKey. Actions that only set environment values leave the work to
 * later steps, but Execute here calls the navigation handler directly, and only for dossier
 * environments.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.NodeNavigation;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Navigates to the item key specified using the dossier associated with the task guide.
    /// </summary>
    public class NavigationDefinition : ScriptActionDefinitionBase
    {
        [XmlIgnore]
        private NodeNavigationHandler NavigationHandler;

        [XmlAttribute("ItemKey")]
        public string ItemKey { get; set; }

        /// <summary>
        /// The handler is created here, so every instance has one before Execute runs, including
        /// one built through this parameterless constructor during XML deserialization.
        /// </summary>
        public NavigationDefinition() : base()
        {
            NavigationHandler = new NodeNavigationHandler();
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                var dossier = dossierEnvironment.GetDossier();
                // Example: ItemKey "Reports" gives "tasks/itemkey/Reports". A null ItemKey
                // concatenates as empty, giving "tasks/itemkey/".
                NavigationHandler.Put(dossier.NodeId, @"tasks/itemkey/" + ItemKey);
            }

            return result;
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            const string msg = "Navigate to {0}.";
            Logger.WarnFormat(msg, ItemKey);
            return new List<string> { _(msg, ItemKey) };
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
