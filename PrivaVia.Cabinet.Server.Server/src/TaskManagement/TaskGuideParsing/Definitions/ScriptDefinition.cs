/*
 * Describes a script element from task guide XML. It holds JavaScript source, a source file name
 * or F2Script source, plus execution steps and flags. SourceLanguage infers the language from
 * which source fields are filled. AddConvertedF2ScriptIfMissing parses and converts the F2Script
 * source once and caches the result. GetReferencedFields reads only that cached result, so the
 * conversion must run first for it to return anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ScriptDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("IgnoreErrors")]
        public bool IgnoreErrors { get; set; }
        [XmlAttribute("IncludePartyDetails")]
        public bool IncludePartyDetails { get; set; }
        /// <summary>
        /// The XML attribute name differs from the property name; the serializer maps
        /// IncludeInstallationReferences onto this property.
        /// </summary>
        [XmlAttribute("IncludeInstallationReferences")]
        public bool IncludeIdentityReferences { get; set; }
        /// <summary>
        /// Each Execute element becomes an ExecuteDefinition stored in this list of the base step
        /// type.
        /// </summary>
        [XmlElement("Execute", typeof(ExecuteDefinition))]
        public List<ScriptStepDefinition> Steps { get; set; }

        [XmlAttribute("Source")]
        // Name of source file for the Javascript code
        public string SourceFilename { get; set; }

 
        [XmlElement("Source")]
        // Javascript source code
        public string Source { get; set; }

        [XmlElement("F2ScriptSource")]
        // F2Script source code
        public string F2ScriptSource { get; set; }

        [XmlIgnore()]
        public Script ConvertedF2Script { get; private set; }

        [XmlIgnore()]
        public ScriptLanguageType? SourceLanguage
        {
            get
            {
                // F2Script source takes precedence. Null or empty strings count as absent, so
                // whitespace-only F2ScriptSource still reads as F2 here.
                if (!string.IsNullOrEmpty(F2ScriptSource))
                    return ScriptLanguageType.F2;
                else if (!string.IsNullOrEmpty(SourceFilename) || !string.IsNullOrEmpty(Source))
                    return ScriptLanguageType.Ruby;

                return null;
            }
        }


        public void AddConvertedF2ScriptIfMissing(PrivaVia.F2.UIRules.TaskManagement.F2Script.F2ScriptTypeEnvironment typeEnvironment, IEnumerable<(string ItemKey, F2ScriptTaskType TaskType)> tasks = null)
        {
            // Blank or whitespace-only source leaves ConvertedF2Script null.
            if (string.IsNullOrWhiteSpace(F2ScriptSource))
                return;

            // Conversion happens once; later calls keep the first result, even when they pass a
            // different task list.
            if (ConvertedF2Script != null)
                return;

            var scriptSvc = new F2ScriptExecutionService();

            var ast = scriptSvc.ParseScript(F2ScriptSource);

            // Declarations built from the type environment and the optional item-key/task-type
            // list are passed to ConvertScript together with the parsed tree.
            var identifierDeclarations = typeEnvironment.CreateTaskGuideScriptIdentifierDeclarations(tasks);

            ConvertedF2Script = scriptSvc.ConvertScript(ast, identifierDeclarations);
        }

         public IEnumerable<IdentifierReference> GetReferencedFields()
         {
             // Yields nothing until AddConvertedF2ScriptIfMissing has produced a converted script.
             if (ConvertedF2Script != null)
             {
                 var scriptSvc = new F2ScriptExecutionService();
                 return scriptSvc.GetReferencedIdentifiers(ConvertedF2Script);
             }

             return Enumerable.Empty<IdentifierReference>();
         }
    }
}
