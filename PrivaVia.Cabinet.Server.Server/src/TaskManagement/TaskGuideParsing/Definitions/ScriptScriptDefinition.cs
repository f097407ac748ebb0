/*
 * Describes a Ruby script task guide action whose source is the element's inner text, with
 * optional case imports and two switches read from XML attributes. Check only validates the
 * imports and, unlike the F2 action, registers nothing further. Execute copies the source and
 * switches onto a dossier or case environment, and GetUsedFieldsInExpressions gathers the fields
 * the imports refer to.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ScriptScriptDefinition : ScriptActionDefinitionBase
    {
        #pragma warning disable 1591

        [XmlAttribute("IncludePartyDetails")]
        public bool IncludePartyDetails { get; set; }

        /// <summary>
        /// The wrapper element here is Import, whereas the F2 action reads Imports. Each entry is a
        /// Case element.
        /// </summary>
        [XmlArray("Import")]
        [XmlArrayItem("Case")]
        public List<ScriptImportDefinition> Imports { get; set; }

        /// <summary>
        /// Read from the IncludeInstallationReferences attribute and passed to the environment as
        /// its identity references switch.
        /// </summary>
        [XmlAttribute("IncludeInstallationReferences")]
        public bool IncludeIdentityReferences { get; set; }

        /// <summary>
        /// Taken from the element's text content and passed unchanged to the environment. Nothing
        /// here checks that it is non-empty.
        /// </summary>
        [XmlText]
        public string Source { get; set; }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            if (Imports != null)
            {
                foreach (var scriptImport in Imports)
                    scriptImport.Check(args, taskTitle, hereItIs);
            }
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                dossierEnvironment.RubySource = Source;
                dossierEnvironment.Language = ScriptLanguageType.Ruby;
                dossierEnvironment.RubyIncludePartyDetails = IncludePartyDetails;
                dossierEnvironment.RubyIncludeIdentityReferences = IncludeIdentityReferences;
                dossierEnvironment.Imports = Imports;
            }
            else
            {
                var caseEnvironment = environment as CaseScriptActionEnvironment;
                if (caseEnvironment != null)
                {
                    caseEnvironment.RubySource = Source;
                    caseEnvironment.Language = ScriptLanguageType.Ruby;
                    caseEnvironment.RubyIncludePartyDetails = IncludePartyDetails;
                    caseEnvironment.RubyIncludeIdentityReferences = IncludeIdentityReferences;
                    caseEnvironment.Imports = Imports;
                }
            }

            return result;
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            const string msg = "Run ruby script.";
            Logger.WarnFormat(msg);
            return new List<string> { _(msg) };
        }

        /// <summary>
        /// Adds into the caller's set, so fields from several imports, or from several actions
        /// sharing one set, are merged without duplicates. A null Imports adds nothing.
        /// </summary>
        public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            if (Imports != null)
            {
                foreach (var scriptImport in Imports)
                    scriptImport.GetUsedFieldsInExpressions(fields, env);
            }
        }
    }
}
