/*
 * Builds the extra data fields for the case or dossier held by a script environment and stores
 * them back on that environment as XML. Execute reads the node id, node type and record kind from
 * the environment type. It starts from the stored record (Add) or an empty dictionary (Replace),
 * applies the listed name/value pairs, and serializes the result with ExtensionDataHandler. Any
 * exception in this load, merge and save step becomes a failed result with a localized message
 * naming the case or dossier. GetAndLogErrorMsgs describes the planned assignments, and Check
 * reports repeated names in the guide definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// One name/value pair read from XML attributes. A missing Name attribute leaves Name null, and
    /// the dictionary lookup in Execute then throws ArgumentNullException, so the action reports
    /// failure.
    /// </summary>
    public class ExtensionDataDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Sets extra data fields on a case or dossier; the merged data goes back into the environment
    /// as XML.
    /// </summary>
    public class ExtensionDataListDefinition : ScriptActionDefinitionBase
    {
        /// <summary>
        /// Only Add and Replace are handled by the switch in Execute; any other value leaves
        /// extensionData null, so it behaves like Replace.
        /// </summary>
        [XmlAttribute("Action")]
        public UpdateAction Action { get; set; }
        /// <summary>
        /// Each repeated ExtensionData child element becomes one entry in document order, and that
        /// order matters because a later entry with the same name overwrites an earlier one.
        /// </summary>
        [XmlElement("ExtensionData")]
        public List<ExtensionDataDefinition> ExtensionDataList { get; set; }

        public ExtensionDataListDefinition()
        {
            // Starting with an empty list keeps the loops in Execute and GetAndLogErrorMsgs
            // working when the definition has no ExtensionData elements.
            ExtensionDataList = new List<ExtensionDataDefinition>();
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            ScriptActionResult result = new ScriptActionResult()
            {
                Success = true,
                ErrorMsgs = new List<string>()
            };

            // Both flags are kept so that the final save and the catch block can pick the same
            // branch again without repeating the type tests.
            bool isDossierScript = environment is DossierScriptActionEnvironment;
            bool isCaseScript = environment is CaseScriptActionEnvironment;

            DossierScriptActionEnvironment currentDossierScript = null;
            CaseScriptActionEnvironment currentCaseScript = null;

            long nodeId;
            int nodeType;
            string extensionDataType;

            if (isDossierScript)
            {
                currentDossierScript = environment as DossierScriptActionEnvironment;
                nodeId = currentDossierScript.GetDossierNodeId();
                // Node type and extra data type pick the stored record: EsdhDossier with
                // DossierExtensionData for a dossier, EsdhCase with CaseExtensionData for a case.
                nodeType = (int)NodeTypes.EsdhDossier;
                extensionDataType = "DossierExtensionData";
            }
            else if (isCaseScript)
            {
                currentCaseScript = environment as CaseScriptActionEnvironment;
                nodeId = currentCaseScript.Case.NodeId;
                nodeType = (int)NodeTypes.EsdhCase;
                extensionDataType = "CaseExtensionData";
            }
            else
            {
                // An environment of any other type is a no-op that reports success.
                return result;
            }

            try
            {
                ExtensionData extensionData = null;

                switch (Action)
                {
                    case UpdateAction.Add:
                        // Add merges into stored data; Replace starts empty, so fields not listed
                        // here are dropped.
                        extensionData = (new ExtensionDataHandler()).Get(nodeType, nodeId, extensionDataType, false);
                        break;
                    case UpdateAction.Replace:
                        extensionData = null;
                        break;
                }

                Dictionary<string, object> extDataDict;

                if (extensionData != null)
                {
                    try
                    {
                        // Parsing errors in the stored XML surface as InvalidOperationException.
                        // They are turned into a UIApplicationException, which the outer catch
                        // then reports as a failed result with this text as its detail.
                        extDataDict = ExtensionDataHandler.ExtensionDataXml2Dict(extensionData.Data);
                    }
                    catch (InvalidOperationException)
                    {
                        throw new UIApplicationException(_("Could not read extra data because of errors in the stored XML document."));
                    }
                }
                else
                {
                    extDataDict = new Dictionary<string, object>();
                }

                // Add specified extension data
                foreach (ExtensionDataDefinition extDataDef in ExtensionDataList)
                {
                    // A later entry with the same name overwrites an earlier one, so the last
                    // value wins; Check reports such duplicates.
                    if (extDataDict.ContainsKey(extDataDef.Name))
                    {
                        extDataDict[extDataDef.Name] = extDataDef.Value;
                    }
                    else
                    {
                        // Add is used only for new keys, because Dictionary.Add throws on an
                        // existing key. For example, stored {A:1, C:5} with entries A=2 and B=3
                        // gives {A:2, B:3, C:5} under Add but only {A:2, B:3} under Replace.
                        extDataDict.Add(extDataDef.Name, extDataDef.Value);
                    }
                }

                // Finally save in environment
                string extensionDataXml = ExtensionDataHandler.ExtensionDataDict2Xml(extDataDict);

                // The XML is only placed on the environment; nothing is written to storage here.
                if (isDossierScript)
                    currentDossierScript.ExtensionDataXml = extensionDataXml;
                else if (isCaseScript)
                    currentCaseScript.ExtensionDataXml = extensionDataXml;
            }
            catch (Exception ex)
            {
                // Exactly one branch below fills these, since environments of other types returned
                // before the try.
                string objectDisplayString = null;
                string errorMessage = null;
                string objectIdentification = null;

                if (isDossierScript)
                {
                    errorMessage = "No extension data was added to the dossier '{0}' (id: {1}).";
                    var dossier = currentDossierScript.GetDossier();
                    objectDisplayString = dossier.Title;
                    objectIdentification = dossier.DocumentNumber.ToString();
                }
                else if (isCaseScript)
                {
                    errorMessage = "No extension data was added to the case '{0}' ({1}).";
                    objectDisplayString = currentCaseScript.Case.Title;
                    objectIdentification = currentCaseScript.Case.F2CaseNumber;
                }

                // The log gets the untranslated template, while the returned message is localized
                // through the _ delegate.
                Logger.WarnFormat(errorMessage,
                    objectDisplayString, objectIdentification);

                // The detail part is left out when the exception message is blank, which leaves a
                // trailing space after the main message.
                string detailedErrorMsg = string.IsNullOrWhiteSpace(ex.Message) ? "" : _("Detailed error message: {0}", ex.Message);
                string errorMsg = _(errorMessage, objectDisplayString, objectIdentification);

                // A new result replaces the success result prepared at the start, carrying a
                // single message that joins the main text and the detail.
                return new ScriptActionResult()
                {
                    Success = false,
                    ErrorMsgs = new List<string> { errorMsg + " " + detailedErrorMsg }
                };
            }

            return result;
        }

        /// <summary>
        /// The messages describe the assignments the action would make, one per entry, each logged
        /// as a warning and then localized; an empty list gives an empty result.
        /// </summary>
        public override List<string> GetAndLogErrorMsgs()
        {
            List<string> errorMsgs = new List<string>();

            foreach (ExtensionDataDefinition extensionData in ExtensionDataList)
            {
                const string msg = "Set extension data field '{0}' to value '{1}'.";
                Logger.WarnFormat(msg, extensionData.Name, extensionData.Value);
                errorMsgs.Add(_(msg, extensionData.Name, extensionData.Value));
            }

            return errorMsgs;
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            // Only name repetition is validated here; names and values themselves are not checked.
            CheckNoDuplicateNames(args, taskTitle, hereItIs);
        }

        /// <summary>
        /// Reports each repeated name once for every repeat after the first; the first occurrence
        /// is never flagged.
        /// </summary>
        private void CheckNoDuplicateNames(CheckArgs args, string taskTitle, string hereItIs)
        {
            // A null list produces no errors.
            if (ExtensionDataList != null)
            {
                HashSet<string> names = new HashSet<string>();
                foreach (var extData in ExtensionDataList)
                {
                    // Names are compared case-sensitively with the default string comparer. For
                    // example, the names A, B, A, A yield two errors, both for A, while a and A
                    // count as different names.
                    if (names.Contains(extData.Name))
                        args.Errors.Add(new CheckError(
                            $"Task '{taskTitle}' in guide '{args.GuideKey}' contains duplicate extension data name '{extData.Name}' in {hereItIs}"));
                    else
                        names.Add(extData.Name);
                }
            }
        }
    }
}
