/*
 * Loads party dialog definitions from every .config file under the party properties directory and
 * its subdirectories into one dictionary keyed by PartyPropertiesType. Parse deserializes each
 * file with a shared XmlSerializer using reader settings built from PartyProperties.xsd.
 * Definitions with an unknown key or no tabs are skipped, and a later definition of the same type
 * replaces an earlier one. For Private dialogs, section-level IsVisible and IsEditable values are
 * copied onto data fields that have none. The result is stored in LocalCache only once CPR,
 * Company and Private definitions are all present, and GetPartyDialog reads from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{
    public class PartyDialogsParser : FileWatchParser<PartyPropertiesType, PartyDialogDefinition>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PartyDialogsParser));
        /// <summary>
        /// Passed together with the serializer into the base Deserialize call.
        /// </summary>
        private static object PartyDialogsSerializerLock = new object();
        private static XmlSerializer _partyDialogsSerializer;

        private static XmlSerializer PartyDialogsSerializer
        {
            get
            {
                // Built on first use and then reused. The handlers only log unknown attributes,
                // nodes, elements and unreferenced objects as warnings, so unexpected XML does not
                // by itself fail deserialization.
                if (_partyDialogsSerializer == null)
                {
                    // Empty overrides leave the mapping from the definition classes' attributes
                    // unchanged.
                    var attributeOverrides = new XmlAttributeOverrides();
                    _partyDialogsSerializer = new XmlSerializer(typeof(PartyDialogsDefinition), attributeOverrides);
                    _partyDialogsSerializer.UnknownAttribute += (sender, args) =>
                    {
                        var attr = args.Attr;
                        Logger.Warn($"Unknown attribute {attr.Name}='{attr.Value}'");
                    };
                    _partyDialogsSerializer.UnknownNode += (sender, args) =>
                    {
                        Logger.Warn("Unknown Node:" + args.Name + "\t" + args.Text);
                    };
                    _partyDialogsSerializer.UnknownElement += (sender, args) => Logger.Warn("Unknown Element: " + args.Element.Name + "\t" + args.Element.InnerXml);
                    _partyDialogsSerializer.UnreferencedObject += (sender, args) => Logger.Warn("Unreferenced Object: " + args.UnreferencedId + "\t" + args.UnreferencedObject.ToString());
                }

                return _partyDialogsSerializer;
            }
        }

        public PartyDialogsParser()
        {
            Watcher.IncludeSubdirectories = true;
            FileExtension = ".config";
            SetPathAndDefaultValueDir(PartyPropertiesAppSettings.Dir);
            var schemaDir = PartyPropertiesAppSettings.SchemaDir;
            // A null SchemaDir is combined as "", which leaves SchemaPath equal to DirectoryPath.
            SchemaPath = Path.Combine(DirectoryPath, schemaDir ?? "");
        }

        public PartyDialogDefinition GetPartyDialog(PartyPropertiesType type)
        {
            return GetElement(type, true);
        }

        protected override void Parse()
        {
            // Built fresh and assigned to LocalCache only at the end, so readers are not handed a
            // partly filled dictionary.
            var partyDialogs = new Dictionary<PartyPropertiesType, PartyDialogDefinition>();
            Logger.Debug($"Parsing party dialogs - scanning directory '{DirectoryPath}'.");

            // A missing directory leaves the dictionary empty, and the validation below then
            // throws for CPR.
            if (Directory.Exists(DirectoryPath))
            {
                var settings = CreateXmlReaderSettings("PartyProperties.xsd", SchemaPath, "Party dialogs");

                // Get all config files in directory 
                foreach (var fileName in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
                {
                    Logger.Debug($"Parsing party dialogs from '{fileName}'.");
                    try
                    {
                        var partyDialogsDefinition = DeserializePartyDialogsFile(fileName, settings);

                        // A file with no PartyDialog entries is logged and skipped rather than
                        // failing the parse.
                        if (partyDialogsDefinition != null && partyDialogsDefinition.PartyDialogs != null && partyDialogsDefinition.PartyDialogs.Count > 0)
                            ParsePartyDialogs(partyDialogsDefinition.PartyDialogs, partyDialogs);
                        else
                            Logger.Warn($"Something went wrong attempting to parse the file '{fileName}'.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Attempting to parse party dialogs file '" + fileName + "' failed, error: " + ex.Message, ex);
                        // Rethrowing stops the whole parse: remaining files are not read, and
                        // LocalCache keeps its previous value.
                        throw;
                    }
                }
            }

            // Runs after all files have been read, so the three required types may be defined in
            // different files.
            ValidatePartyDialogTypes(partyDialogs);

            LocalCache = partyDialogs;
        }

        /// <summary>
        /// Throws on the first missing type in the order CPR, Company, Private, so only one is
        /// reported per parse.
        /// </summary>
        private void ValidatePartyDialogTypes(Dictionary<PartyPropertiesType, PartyDialogDefinition> partyDialogs)
        {
            if (!partyDialogs.ContainsKey(PartyPropertiesType.CPR))
                PopulateAndThrowMissingTypeError(PartyPropertiesType.CPR);

            if (!partyDialogs.ContainsKey(PartyPropertiesType.Company))
                PopulateAndThrowMissingTypeError(PartyPropertiesType.Company);

            if (!partyDialogs.ContainsKey(PartyPropertiesType.Private))
                PopulateAndThrowMissingTypeError(PartyPropertiesType.Private);
        }

        private void PopulateAndThrowMissingTypeError(PartyPropertiesType type)
        {
            var stringType = EnumLocalizer.GetEnumDescription(typeof(PartyPropertiesType), type, true);
            var errMessage = _("Missing party properties dialog for type: '{0}'", stringType);
            throw new ValidationException(errMessage);
        }

        private PartyDialogsDefinition DeserializePartyDialogsFile(string filename, System.Xml.XmlReaderSettings settings)
        {
            return Deserialize<PartyDialogsDefinition>(filename, PartyDialogsSerializer, PartyDialogsSerializerLock, settings);
        }

        private void ParsePartyDialogs(List<PartyDialogDefinition> partyDialogDefinitions, Dictionary<PartyPropertiesType, PartyDialogDefinition> partyDialogs)
        {
            // The dictionary is shared across files, so duplicates are resolved across the whole
            // directory in file enumeration order.
            foreach (var partyDialogDef in partyDialogDefinitions)
            {
                if (!ValidatePartyDialog(partyDialogDef, out PartyPropertiesType type))
                    continue;

                if (partyDialogs.ContainsKey(type))
                    Logger.Debug($"Multiple dialog definitions of type: '{type}' found, the last found one will be used.");

                // Inheritance is applied before the definition is stored, and it only affects
                // Private dialogs.
                ApplyIsEditableDirectiveFromSection(partyDialogDef, type);
                ApplyIsVisibleDirectiveFromSection(partyDialogDef, type);

                partyDialogs[type] = partyDialogDef;
            }
        }

        private bool ValidatePartyDialog(PartyDialogDefinition partyDialogDef, out PartyPropertiesType type)
        {
            // This Enum.TryParse overload is case-sensitive, so Key must match a
            // PartyPropertiesType name exactly.
            if (!Enum.TryParse(partyDialogDef.Key, out type))
            {
                var typeNames = string.Join(",", Enum.GetNames(typeof(PartyPropertiesType)));
                Logger.Warn($"The key '{partyDialogDef.Key}' does not correspond to a valid type, valid types are '{typeNames}'");
                return false;
            }

            // A dialog without tabs is dropped, so it cannot replace an earlier valid definition
            // of the same type.
            if (partyDialogDef.Tabs.Count == 0)
            {
                Logger.Warn($"A party dialog definition of type: '{type}' did not contain any tab definitions, the dialog definition will be ignored.");
                return false;
            }

            return true;
        }

        private void ApplyIsEditableDirectiveFromSection(PartyDialogDefinition partyDialogDef, PartyPropertiesType type)
            => ApplyDirectiveFromSection(
            partyDialogDef,
            type,
            section => section.IsEditable,
            field => field.IsEditable,
            (field, value) => field.IsEditable = value);

        private void ApplyIsVisibleDirectiveFromSection(PartyDialogDefinition partyDialogDef, PartyPropertiesType type)
            => ApplyDirectiveFromSection(
            partyDialogDef,
            type,
            section => section.IsVisible,
            field => field.IsVisible,
            (field, value) => field.IsVisible = value);

        /// <summary>
        /// Applies an attribute from a section to its data fields if the type of the party dialog is a private person.
        /// </summary>
        private void ApplyDirectiveFromSection(PartyDialogDefinition partyDialogDef, PartyPropertiesType type,
            Func<PartyDialogSectionDefinition, string> sectionGetter,
            Func<PartyDialogDataFieldDefinition, string> fieldGetter,
            Action<PartyDialogDataFieldDefinition, string> fieldSetter)
        {
            // Other dialog types keep their field attributes exactly as written.
            if (type != PartyPropertiesType.Private) return;

            foreach (var section in partyDialogDef.Tabs.SelectMany(tab => tab.Sections))
            {
                // A section with no value for the attribute leaves its fields untouched.
                if (sectionGetter(section) == null) continue;

                // Only fields with a null or empty value inherit. A section with
                // IsVisible="hasRole:x" gives its unmarked fields "hasRole:x", while a field with
                // IsVisible="false" keeps its own value.
                foreach (var field in section.DataFields.Where(field => string.IsNullOrEmpty(fieldGetter(field))))
                    fieldSetter(field, sectionGetter(section));
            }
        }
    }
}
