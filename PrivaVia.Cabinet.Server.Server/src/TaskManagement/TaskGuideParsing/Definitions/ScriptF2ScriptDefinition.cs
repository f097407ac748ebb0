/*
 * Describes a script task guide action in the F2 language, read from XML as source text, optional
 * case imports and a party details switch. Check validates each import and then adds the script to
 * args.F2Scripts, together with the record scope, the context flag, the imports and the location
 * text. Execute only copies the script settings onto the dossier or case environment; nothing in
 * this file runs the script.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    #pragma warning disable 1591 // Missing summary/param/return, can not fix sofar, as it's empty

    public class ScriptF2ScriptDefinition : ScriptActionDefinitionBase
    {
        [XmlAttribute("IncludePartyDetails")]
        public bool IncludePartyDetails { get; set; }

        [XmlArray("Imports")]
        [XmlArrayItem("Case")]
        public List<F2ScriptCaseImportDefinition> Imports { get; set; }

        [XmlElement("Source")]
        public F2ScriptSourceDefinition Source { get; set; }

        /// <summary>
        /// Requires a Source element. When none was read, Source is null and this getter throws
        /// NullReferenceException. Check always reaches this getter, and Execute reaches it for
        /// dossier and case environments.
        /// </summary>
        [XmlIgnore]
        public string SourceCode { get { return Source.Source; } }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            if (Imports != null)
            {
                foreach (var scriptImport in Imports)
                    scriptImport.Check(args, taskTitle, hereItIs);
            }

            args.F2Scripts.Add(new F2ScriptDefinition(SourceCode, args.RecordScope, isDossierContext, Imports, hereItIs));
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                dossierEnvironment.RubySource = SourceCode;
                dossierEnvironment.Language = ScriptLanguageType.F2;
                dossierEnvironment.RubyIncludePartyDetails = IncludePartyDetails;
                // Identity references are always switched off for F2 scripts, whereas the Ruby
                // action takes this switch from its XML.
                dossierEnvironment.RubyIncludeIdentityReferences = false;
                // The same list instance is handed to the environment, so later changes to Imports
                // are visible through it.
                dossierEnvironment.Imports = Imports;
            }
            else
            {
                var caseEnvironment = environment as CaseScriptActionEnvironment;
                if (caseEnvironment != null)
                {
                    caseEnvironment.RubySource = SourceCode;
                    caseEnvironment.Language = ScriptLanguageType.F2;
                    caseEnvironment.RubyIncludePartyDetails = IncludePartyDetails;
                    caseEnvironment.RubyIncludeIdentityReferences = false;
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
        /// Adds into the caller's set, so fields from several imports are merged without
        /// duplicates. A null Imports adds nothing.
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
