/*
 * Renders a text template embedded in this assembly with supplied data and writes the result to a
 * UTF-8 file. MergeAndWriteToFile loads the template through GetTemplateContent, then merges it
 * with TextMerge. The merge settings embed error messages, treat nulls as empty text and turn off
 * HTML escaping and unescaping. They also register three helper functions that templates can call:
 * CBool, CString and XmlString.
 */
using PrivaVia.StringUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace F2ExtensionGenerator.Base
{
    public static class TemplateHelper
    {
        public static string MergeAndWriteToFile(string outputFilename, string templateName, object mergeData)
        {
            var mergeSettings = new TextMergeSettings
            {
                EmbedErrorMessages = true,
                NullValuesAsEmptyString = true,
                DoHtmlEscapeValues = false,
                DoHtmlUnescapeCode = false,
                ExtraFunctions = GetMergeFunctions()
            };
            string template = GetTemplateContent(templateName);
            string resultText = TextMerge.Merge(template, mergeData, mergeSettings);
            // Overwrites any existing file; the return value is simply the path that was passed
            // in.
            File.WriteAllText(outputFilename, resultText, System.Text.Encoding.UTF8);
            return outputFilename;
        }

        private static string GetTemplateContent(string templateName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The name is "<assembly name>.Templates.<template>.txt", so template "Model" in
            // assembly "Gen" gives "Gen.Templates.Model.txt".
            string resourceName = String.Format("{0}.Templates.{1}", assembly.GetName().Name, templateName + ".txt");

            // When no resource has that name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static Dictionary<string, Func<ITextMergeParameterProvider, object>> GetMergeFunctions()
        {
            var functions = new Dictionary<string, Func<ITextMergeParameterProvider, object>>();
            functions.Add("CBool", CBool);
            functions.Add("CString", CString);
            functions.Add("XmlString", XmlString);
            return functions;
        }

        private static object CBool(ITextMergeParameterProvider parameters)
        {
            var value = parameters.GetParameter<bool>(0);
            // Returns lower-case literals, whereas bool.ToString would give "True" or "False".
            return value ? "true" : "false";
        }

        private static string CString(ITextMergeParameterProvider parameters)
        {
            var value = parameters.GetParameter<string>(0);
            // Doubles each double quote, the escaping used in C# verbatim strings, so a"b becomes
            // a""b; null becomes empty.
            return value == null ? "" : value.Replace("\"", "\"\"");
        }

        private static string XmlString(ITextMergeParameterProvider parameters)
        {
            var value = parameters.GetParameter<string>(0);
            // Replaces the XML special characters <, >, &, double quote and apostrophe with
            // entities; null becomes empty.
            return value == null ? "" : System.Security.SecurityElement.Escape(value);
        }
    }
}
