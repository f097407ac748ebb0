/*
 * Runs the task management parsers over the configured folders and collects every problem into one
 * StandaloneParserResult instead of stopping at the first failure. The stages run in a fixed
 * order: info fields, then forms parsed against those fields, then each *.guide.xml deserialized
 * with schema validation, then module definitions checked against the fields and form names, and
 * finally each guide parsed against all of these. Each stage has its own try/catch, so a failed
 * stage leaves its output null or empty and the later stages still run. Errors tied to a file are
 * filed under its bare file name, and all others go to the global list.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using System.Collections.Generic;
using System.Xml.Schema;
using PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing.InfoFieldsValidator;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating.FormsValidator;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.StandaloneParser;

namespace PrivaVia.F2.TaskGuideValidator
{
    public class ParserUtility
    {
        /// <summary>
        /// The three parsers are created once in the constructor and reused by every stage;
        /// GuideParser handles both the forms and the individual guides.
        /// </summary>
        private InfoFieldsParser FieldsParser;
        private TaskGuideParser GuideParser;
        private ModulesParser ModuleParser;

        public ParserUtility()
        {
            FieldsParser = new InfoFieldsParser(Product.F2.Common.TaskManagement.Utility.TaskManagementReferenceTypes.CaseOnly, false);
            GuideParser = new TaskGuideParser();
            ModuleParser = new ModulesParser(false);
        }

        /// <summary>
        /// TotalErrors adds the per-file error counts to the global count; for example, files with
        /// 3 and 1 errors plus 2 global errors give 6.
        /// </summary>
        public StandaloneParserResult ValidateConfigs()
        {
            var toReturn = new StandaloneParserResult();
            ValidateParse(ref toReturn);

            toReturn.TotalErrors = toReturn.Files.Select(r => r.Errors.Count).Sum() + toReturn.GlobalErrors.Count;
            return toReturn;
        }

        private void ValidateParse(ref StandaloneParserResult result)
        {
            // If a parsing stage throws, fields and forms stay null and are still passed to the
            // later stages. The module container starts out empty, so guide parsing gets a
            // container even when modules are disabled or loading them fails.
            Product.F2.Common.TaskManagement.Fields.InfoFieldsDefinition fields = null;
            var moduleEntityDefinitions = new ModuleDefinitionsContainer();
            FormsDefinition forms = null;
            var configs = new List<TaskGuideDefinition>();

            try
            {
                fields = FieldsParser.ParseAndReturnErrors(false, out var errors);
                foreach (var error in errors)
                {
                    // Errors with no file name go to the global list. All others are keyed by
                    // Path.GetFileName, which drops the subfolder from the key.
                    if (error.Filename == null)
                        result.GlobalErrors.Add(new StandaloneParserResult.Error
                        {
                            Message = error.Message
                        });
                    else
                        result.GetOrAddFile(Path.GetFileName(error.Filename)).Errors
                            .Add(new StandaloneParserResult.Error
                            {
                                Message = error.Message
                            });
                }
            }
            catch (Exception e)
            {
                // An exception here is reported globally with its stack trace, and the null fields
                // value is still handed to form parsing.
                result.GlobalErrors.Add(new StandaloneParserResult.Error
                {
                    Message = e.Message,
                    StackTrace = e.StackTrace
                });
            }


            try
            {
                forms = GuideParser.ParseForms(false, out var errors, fields);
                foreach (var error in errors)
                {
                    if (error.Filename == null)
                        result.GlobalErrors.Add(new StandaloneParserResult.Error
                        {
                            Message = error.Message
                        });
                    else
                        result.GetOrAddFile(Path.GetFileName(error.Filename)).Errors
                            .Add(new StandaloneParserResult.Error
                            {
                                Message = error.Message
                            });
                }
            }
            catch (Exception e)
            {
                result.GlobalErrors.Add(new StandaloneParserResult.Error
                {
                    Message = e.Message,
                    StackTrace = e.StackTrace
                });
            }

            // Search is recursive from the directory that ResetDirs assigns, matching only the
            // *.guide.xml suffix.
            foreach (var filename in Directory.EnumerateFiles(
                         FileWatchParser<string, TaskGuideDefinition>.DirectoryPath, "*.guide.xml",
                         SearchOption.AllDirectories))
            {
                // The key is computed outside the try, so an exception from FilePath2TaskGuideKey
                // is not caught here and propagates out of ValidateParse.
                var key = GuideParser.FilePath2TaskGuideKey(filename);
                try
                {
                    // The reader settings come from guide.xsd, so schema violations surface as
                    // exceptions during Deserialize.
                    var config = Deserilize(filename, GuideParser.CreateXmlReaderSettings("guide.xsd"));
                    config.FileName = filename;
                    config.Key = key;

                    // Only guides that deserialize are added, so a file that fails here is not
                    // parsed later and is not in the list handed to other guides.
                    configs.Add(config);
                }
                catch (Exception e)
                {
                    if (e.InnerException is XmlSchemaValidationException jsonEx)
                        result.GetOrAddFile(Path.GetFileName(filename)).Errors.Add(new StandaloneParserResult.Error
                        {
                            Message =
                                $"{jsonEx.Message} (at line {jsonEx.LineNumber}:{jsonEx.LinePosition})",
                            StackTrace = jsonEx.StackTrace
                        });
                    else
                        result.GetOrAddFile(Path.GetFileName(filename)).Errors.Add(new StandaloneParserResult.Error
                        {
                            Message = e.Message,
                            StackTrace = e.StackTrace
                        });
                }
            }

            // When modules are disabled this stage is skipped and the empty container from the
            // start is used.
            if (!TaskGuideParser.ModulesDisabled)
            {
                try
                {
                    // If form parsing threw, forms is null and this throws a non-ParserException,
                    // which is reported by the general catch below.
                    var formNames = forms.GetKeys().ToList();

                    // Validate fills moduleErrors instead of throwing; each message is filed under
                    // the "ModuleFiles" entry, which stands for no real file.
                    var moduleErrors = new List<CheckError>();
                    moduleEntityDefinitions = ModuleParser.GetModuleDefinitions();
                    moduleEntityDefinitions.Validate(fields, formNames, moduleErrors, false);

                    if (moduleErrors.Any())
                        result.GetOrAddFile("ModuleFiles").Errors.AddRange(moduleErrors.Select(e =>
                            new StandaloneParserResult.Error
                            {
                                Message = e.Message
                            }));
                }
                catch (ParserException e)
                {
                    // Parser failures while loading modules go to the "ModuleFiles" entry, and any
                    // other exception goes to the global list.
                    result.GetOrAddFile("ModuleFiles").Errors.Add(new StandaloneParserResult.Error
                    {
                        Message = e.Message,
                        StackTrace = e.StackTrace
                    });
                }
                catch (Exception e)
                {
                    result.GlobalErrors.Add(new StandaloneParserResult.Error
                    {
                        Message = e.Message,
                        StackTrace = e.StackTrace
                    });
                }
            }


            foreach (var config in configs)
            {
                try
                {
                    // Each guide is parsed with the full list of deserialized guides plus whatever
                    // forms, fields and modules the earlier stages produced, even when some of
                    // those are null.
                    GuideParser.ParseTaskGuide(config.FileName, config, configs, forms, fields,
                        moduleEntityDefinitions, out var errors);

                    if (errors.Any())
                        result.GetOrAddFile(Path.GetFileName(config.FileName)).Errors.AddRange(errors.Select(e =>
                            new StandaloneParserResult.Error {Message = e.Message}));
                }
                catch (ValidationException ve)
                {
                    // A ValidationException carries several errors, and each becomes its own entry
                    // for the file, with the message converted by ToString.
                    result.GetOrAddFile(Path.GetFileName(config.FileName)).Errors.AddRange(
                        ve.Errors.Select(e => new StandaloneParserResult.Error {Message = e.Message.ToString()}));
                }
                catch (Exception e)
                {
                    // Any other exception becomes a single entry with its stack trace, and the
                    // loop goes on to the next guide.
                    result.GetOrAddFile(Path.GetFileName(config.FileName)).Errors.Add(new StandaloneParserResult.Error
                    {
                        Message = e.Message,
                        StackTrace = e.StackTrace
                    });
                }
            }
        }


        /// <summary>
        /// The using block disposes the reader once the shared serializer has read the whole
        /// document, and the result is cast to TaskGuideDefinition.
        /// </summary>
        private TaskGuideDefinition Deserilize(string filename, XmlReaderSettings settings)
        {
            using (var reader = XmlReader.Create(filename, settings))
            {
                return (TaskGuideDefinition) TaskGuideParser.TaskGuideSerializer.Deserialize(reader);
            }
        }
    }
}
