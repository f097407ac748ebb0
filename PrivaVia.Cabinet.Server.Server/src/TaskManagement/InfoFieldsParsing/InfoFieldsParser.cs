/*
 * Loads info field definitions from every .fields.xml file under a directory tree, checks each
 * against a fields.xsd schema and merges them into one InfoFieldsDefinition. ParseAndReturnErrors
 * drives the work: each file goes through ParseFields, which deserializes it, post-processes it
 * and turns its search templates into read-only fields. Embedded builtin types and fields are then
 * added where their names are not already taken, and InfoFieldsValidator checks the merged whole.
 * Errors are collected into a list and rethrown only under certain flags, and the result is stored
 * in LocalCache under the key true.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing
{
    public class InfoFieldsParser : FileWatchParser<bool, InfoFieldsDefinition>
    {
        /// <summary>
        /// Uses the TaskGuideDir setting, or "/TaskGuides" when it is unset, as the root directory.
        /// The validator is built from the repository passed here, so assigning ReferenceTypes
        /// later does not reach it.
        /// </summary>
        public InfoFieldsParser(IReferenceTypeRepository referenceTypes = null, bool throwOnParseErrors = false)
        {
            Watcher.IncludeSubdirectories = true;
            FileExtension = ".fields.xml";
            SetAppSettingsKeyAndDefaultValueDir("TaskGuideDir", "/TaskGuides");
            SchemaPath = Path.Combine(DirectoryPath, TaskManagementAppSettings.TaskGuideSchemaDir);
            ReferenceTypes = referenceTypes;
            Validator = new InfoFieldsValidator(ReferenceTypes);
            ThrowOnParseErrors = throwOnParseErrors;
        }

        /// <summary>
        /// SchemaPath is recomputed here because the chained constructor derived it from the
        /// settings directory, not from infoFieldsDirectory.
        /// </summary>
        public InfoFieldsParser(string infoFieldsDirectory, IReferenceTypeRepository referenceTypes = null, bool throwOnParseErrors = false) 
            : this(referenceTypes, throwOnParseErrors)
        {
            DirectoryPath = infoFieldsDirectory;
            SchemaPath = Path.Combine(DirectoryPath, TaskManagementAppSettings.TaskGuideSchemaDir);
        }

        public IReferenceTypeRepository ReferenceTypes { get; set; }

        private InfoFieldsValidator Validator { get; set; }
        private bool ThrowOnParseErrors { get; set; }

        protected override void Parse()
        {
            // Always asks for exceptions and discards the error list, so failures surface only by
            // throwing.
            ParseAndReturnErrors(true, out var _);
        }

        /// <summary>
        /// When the directory does not exist, this returns an empty definition without builtins and
        /// leaves LocalCache empty.
        /// </summary>
        public InfoFieldsDefinition ParseAndReturnErrors(bool throwOnException, out List<InfoFieldsValidator.Error> errors)
        {
            errors = new List<InfoFieldsValidator.Error>();
            var infoFields = new InfoFieldsDefinition();
            var cache = new Dictionary<bool, InfoFieldsDefinition>();
            if (Directory.Exists(DirectoryPath))
            {
                var settings = CreateXmlReaderSettings("fields.xsd", SchemaPath, "Info fields");
                var files = Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard,
                    SearchOption.AllDirectories);
                // When TheOnlyFileToCompile is set, only files with exactly that file name, in any
                // subdirectory, are parsed.
                foreach (var filepath in files.Where(f => InfoFieldsAppSettings.TheOnlyFileToCompile.Value == null
                                                          || Path.GetFileName(f) == InfoFieldsAppSettings
                                                              .TheOnlyFileToCompile.Value))
                {
                    try
                    {
                        logger.Debug("Parse fields file: " + filepath);
                        InfoFieldsDefinition currentInfoFields = ParseFields(filepath, settings);
                        // With throwOnException false, a file that mixes Property and Field tags
                        // is reported but its contents are still merged.
                        if (!currentInfoFields.IsExclusivelyPropertyOrFields())
                        {
                            var errorMsg = $"The task guide .fields file '{filepath}' contains usage of both the 'Property' and 'Field' tag. Please choose either 'Properties' and 'Property' or 'Fields' and 'Field' tags exclusively.";
                            // The exception thrown here is caught by the handlers below, so it
                            // escapes only when ThrowOnParseErrors is also true.
                            if (throwOnException) throw new ValidationException(errorMsg);
                            errors.Add(new InfoFieldsValidator.Error(errorMsg, filepath));
                        }
                        infoFields.Variables.AddRange(currentInfoFields.Variables);
                        infoFields.Fields.AddRange(currentInfoFields.Fields);
                        infoFields.Types.AddRange(currentInfoFields.Types);
                        infoFields.SearchTemplates.AddRange(currentInfoFields.SearchTemplates);
                    }
                    catch (ParserException e)
                    {
                        logger.Error(e);
                        errors.Add(new InfoFieldsValidator.Error(e.Message, filepath));
                        // Both flags must be true to rethrow. With throwOnException true but
                        // ThrowOnParseErrors false, the error is only logged and recorded, and
                        // parsing moves on to the next file.
                        if (ThrowOnParseErrors & throwOnException) throw;
                    }
                    catch (Exception e)
                    {
                        logger.Error("Failed to load fields file '" + filepath + "'", e);
                        errors.Add(new InfoFieldsValidator.Error("Failed to load fields file '" + filepath + "': " + e.Message, filepath));
                        if (ThrowOnParseErrors & throwOnException) throw;
                    }
                }
                // Builtins are added after all files are merged, so a file can override a builtin
                // type or field of the same name, and the validator also checks the builtins.
                AddBuiltinFields(infoFields, settings);
                errors.AddRange(Validator.Validate(infoFields, throwOnException));
                // The cache holds a single entry, keyed by true, for the whole merged definition.
                cache.Add(true, infoFields);
            }
            LocalCache = cache;
            return infoFields;
        }

        private static XmlSerializer FieldsSerializer
        {
            get
            {
                // Created on first use and then reused by every parser instance. Deserialization
                // itself is serialized through FieldsSerializerLock.
                if (_fieldsSerializer == null) _fieldsSerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(InfoFieldsDefinition), null);
                return _fieldsSerializer;
            }
        }
        
        private InfoFieldsDefinition ParseFieldsFile(string filename, XmlReaderSettings settings)
        {
            return Deserialize<InfoFieldsDefinition>(filename, FieldsSerializer, FieldsSerializerLock, settings);
        }

        private InfoFieldsDefinition ParseFields(string filepath, XmlReaderSettings settings)
        {
            var infoFieldsDefinition = ParseFieldsFile(filepath, settings);
            var fieldsFileName = Path.GetFileName(filepath);
            // Each item is tagged with the file name only, without its directory, so files with
            // the same name in different subdirectories are not told apart.
            infoFieldsDefinition.Variables.ForEach(f => f.PostProcessVariable(fieldsFileName, null));
            infoFieldsDefinition.Fields.ForEach(f => f.PostProcessField(fieldsFileName, null));
            infoFieldsDefinition.Types.ForEach(t => t.PostProcessType(fieldsFileName));
            // Each search template becomes a non-writable field with the template's name as both
            // Name and Title. For example, a template named "Orders" yields a field "Orders" whose
            // Writable expression is "false".
            foreach (InfoFieldsSearchTemplateDefinition searchTemplateDefinition in infoFieldsDefinition.SearchTemplates)
            {
                InfoFieldDefinition infoFieldDefinition = new InfoFieldDefinition
                {
                    Name = searchTemplateDefinition.Name,
                    Title = searchTemplateDefinition.Name,
                    Type = searchTemplateDefinition.Type,
                    Writable = new ExpressionDefinition("false"),
                    FileName = fieldsFileName,
                    LayoutOnly = searchTemplateDefinition.LayoutOnly
                };
                infoFieldsDefinition.Fields.Add(infoFieldDefinition);
            }
            return infoFieldsDefinition;
        }

        private void AddBuiltinFields(InfoFieldsDefinition infoFields, XmlReaderSettings settings)
        {
            InfoFieldsDefinition builtins = DeserializeEmbeddedResource<InfoFieldsDefinition>(typeof(InfoFieldsParser), "PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing.builtins.fields.xml", FieldsSerializer, settings);
            // If the embedded resource yields no Fields list, no builtin types are added either.
            if (builtins?.Fields == null) return;
            foreach (InfoTypeDefinition type in builtins.Types)
            {
                // A builtin is skipped when its name already appears in the lookup, so definitions
                // loaded from files take precedence.
                if (!infoFields.TypeLookup.ContainsKey(type.Name))
                    infoFields.Types.Add(type);
            }
            foreach (InfoFieldDefinition field in builtins.Fields)
            {
                if (!infoFields.FieldLookup.ContainsKey(field.Name))
                    infoFields.Fields.Add(field);
            }
            // Rebuilds the lookups so they include the builtins just appended.
            infoFields.PrepareLookup();
        }
        private static XmlSerializer _fieldsSerializer;
        /// <summary>
        /// Shared by all instances, matching the static serializer it guards.
        /// </summary>
        private static object FieldsSerializerLock = new();
    }
}
