using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PrivaVia.Utility;

namespace PrivaVia.OpenXml.Merge
{
    /// <summary>
    /// Fills "$field$" merge fields with values from the merge data. A field may end in a date
    /// format, "$field.date(dd-MM-yyyy HH:mm)$". A list field "$[list].property$" repeats the table
    /// row holding it (or its paragraph outside a table) once per element of the list, filled from
    /// that element. Fields starting with one of the given prefixes are postponed: left as they are
    /// for a later merge. Keys are looked up case-insensitively.
    /// </summary>
    public class DollarFieldReplacer
    {
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        static Regex fieldRegex = new Regex(@"^\$(?<name>[^\s$<>]+?)(?:\.(?<function>[A-Za-z]+)\((?<argument>[^)]*)\))?\$$", RegexOptions.Compiled | RegexOptions.Singleline);
        static Regex listFieldRegex = new Regex(@"\$\[(?<list>[^\]\s$<>]*)\]\.(?<name>[^\s$<>]+?)(?:\.(?<function>[A-Za-z]+)\((?<argument>[^)]*)\))?\$", RegexOptions.Compiled);

        private readonly Dictionary<string, object> mergeData;
        private readonly bool postponeFieldsStartingWithPrefix;
        private readonly List<string> fieldNamePrefixes;
        private readonly PhraseReplacer phraseReplacer;
        private readonly MergeFieldFormatStrings formatStrings;

        public HashSet<string> FieldsUsed { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        public HashSet<string> FieldsPostponed { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        public List<string> ErrorMessages { get; } = new List<string>();

        public DollarFieldReplacer(IDictionary mergeData, bool postponeFieldsStartingWithPrefix, List<string> fieldNamePrefixes, PhraseReplacer phraseReplacer, MergeFieldFormatStrings formatStrings)
        {
            this.mergeData = ToCaseInsensitive(mergeData);
            this.postponeFieldsStartingWithPrefix = postponeFieldsStartingWithPrefix;
            this.fieldNamePrefixes = fieldNamePrefixes ?? new List<string>();
            this.phraseReplacer = phraseReplacer;
            this.formatStrings = formatStrings;
        }

        static Dictionary<string, object> ToCaseInsensitive(IDictionary data)
        {
            var result = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            if (data != null)
            {
                foreach (DictionaryEntry entry in data)
                {
                    if (entry.Key is string key)
                        result[key] = entry.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Repeats each table row (or paragraph) holding a field of a list in the merge data once
        /// per list element. An empty list removes the row; a list missing from the data is left for
        /// ReplaceDollarFields, which reports its fields as unknown.
        /// </summary>
        public void ExpandListMergeFields(OpenXmlPart part)
        {
            var containers = part.RootElement.Descendants<Text>()
                .Where(t => listFieldRegex.IsMatch(t.Text))
                .Select(t => (OpenXmlElement)t.Ancestors<TableRow>().FirstOrDefault() ?? t.Ancestors<Paragraph>().FirstOrDefault())
                .Where(c => c != null)
                .Distinct()
                .ToList();

            foreach (var container in containers)
            {
                // A container inside another that was already expanded is no longer in the tree.
                if (container.Parent == null || !container.Ancestors().Any(a => a == part.RootElement))
                    continue;

                var listName = listFieldRegex.Match(container.InnerText).Groups["list"].Value;
                if (!mergeData.TryGetValue(listName, out var listValue) || !(listValue is IEnumerable list) || listValue is string)
                    continue;

                var templateXml = container.OuterXml;
                OpenXmlElement insertAfter = container;
                foreach (var element in list.OfType<IDictionary>())
                {
                    var elementData = ToCaseInsensitive(element);
                    var xml = listFieldRegex.Replace(templateXml, m => m.Groups["list"].Value.Equals(listName, StringComparison.InvariantCultureIgnoreCase)
                        ? ReplaceField(m.Value, "[" + listName + "]." + m.Groups["name"].Value, elementData.TryGetValue(m.Groups["name"].Value, out var v), v, m.Groups["function"], m.Groups["argument"].Value)
                        : m.Value);
                    if (phraseReplacer != null)
                        xml = phraseReplacer.ReplacePhrasesInXml(xml, part, ToVariants(elementData), false);

                    OpenXmlElement copy = container is TableRow ? new TableRow(xml) : new Paragraph(xml);
                    insertAfter.InsertAfterSelf(copy);
                    insertAfter = copy;
                }
                container.Remove();
            }
            part.RootElement.Save();
        }

        static IEnumerable<string> ToVariants(Dictionary<string, object> elementData)
        {
            return elementData.TryGetValue(WordTemplateMerger.PhraseVariantKey, out var v) ? v as IEnumerable<string> : null;
        }

        /// <summary>
        /// Replaces every remaining "$field$" of the part's XML with its value. Phrase and signature
        /// references are left to the phrase engine.
        /// </summary>
        public void ReplaceDollarFields(OpenXmlPart part)
        {
            part.ModifyPart(xml => DollarFieldIterator.IterateMatchingDollarSigns(xml, ReplaceMatch));
            part.RootElement.Reload();
        }

        string ReplaceMatch(string text)
        {
            if (BasePhraseEngine.PhraseRegex.IsMatch(text) || BasePhraseEngine.SignatureRegex.IsMatch(text))
                return text;
            var m = fieldRegex.Match(text);
            if (!m.Success)
                return text;

            var name = m.Groups["name"].Value;
            if (postponeFieldsStartingWithPrefix && fieldNamePrefixes.Any(p => name.StartsWith(p, StringComparison.InvariantCultureIgnoreCase)))
            {
                FieldsPostponed.Add(name);
                return text;
            }
            return ReplaceField(text, name, mergeData.TryGetValue(name, out var value), value, m.Groups["function"], m.Groups["argument"].Value);
        }

        string ReplaceField(string text, string name, bool found, object value, Group function, string argument)
        {
            FieldsUsed.Add(name);
            var result = Evaluate(name, found, value, function, argument);
            switch (result.Result)
            {
                case MergeExpressionEvaluateResult.ResultType.Ok:
                    return ToXmlText(result.ExpressionValue);
                case MergeExpressionEvaluateResult.ResultType.Unknown:
                    ErrorMessages.Add(WordTemplateMerger.GetErrorMessage(text.Trim('$'), result.Error));
                    return text;
                default:
                    var error = WordTemplateMerger.GetErrorMessage(text.Trim('$'), result.Error);
                    ErrorMessages.Add(error);
                    return "*** " + SecurityElement.Escape(error);
            }
        }

        MergeExpressionEvaluateResult Evaluate(string name, bool found, object value, Group function, string argument)
        {
            if (!found)
                return MergeExpressionEvaluateResult.BuildUnknownResult(name);
            if (!function.Success)
                return MergeExpressionEvaluateResult.BuildOkResult(ConvertMergeValueToString(value, formatStrings), name);
            if (!function.Value.Equals("date", StringComparison.InvariantCultureIgnoreCase))
                return MergeExpressionEvaluateResult.BuildErrorResult(_("Unknown function '{0}'.", function.Value), name);
            if (!(value is DateTime date))
                return MergeExpressionEvaluateResult.BuildErrorResult(_("The field '{0}' is not a date.", name), name);
            try
            {
                var format = argument.Replace("&quot;", "").Trim().Trim('"', '\'');
                return MergeExpressionEvaluateResult.BuildOkResult(date.ToString(format), name);
            }
            catch (FormatException e)
            {
                return MergeExpressionEvaluateResult.BuildErrorResult(e.Message, name);
            }
        }

        /// <summary>
        /// Escapes the value for a w:t element; line breaks become w:br elements.
        /// </summary>
        static string ToXmlText(string value)
        {
            var lines = SecurityElement.Escape(value).Replace("\r\n", "\n").Split('\n');
            return string.Join("</w:t><w:br/><w:t xml:space=\"preserve\">", lines);
        }

        /// <summary>
        /// Text of a merge value: dates without their time (followed by dateTimeStrippedMarker when
        /// a time was stripped), numbers in the given formats, lists joined with ", ".
        /// </summary>
        public static string ConvertMergeValueToString(object value, MergeFieldFormatStrings formatStrings, string dateTimeStrippedMarker = null)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case string s:
                    return s;
                case DateTime d:
                    return d.ToShortDateString() + (d.TimeOfDay != TimeSpan.Zero ? dateTimeStrippedMarker : null);
                case int i when !string.IsNullOrEmpty(formatStrings?.IntFormat):
                    return i.ToString(formatStrings.IntFormat);
                case decimal m when !string.IsNullOrEmpty(formatStrings?.DecimalFormat):
                    return m.ToString(formatStrings.DecimalFormat);
                case double f when !string.IsNullOrEmpty(formatStrings?.DoubleFormat):
                    return f.ToString(formatStrings.DoubleFormat);
                case IEnumerable list:
                    return string.Join(", ", list.Cast<object>().Select(o => ConvertMergeValueToString(o, formatStrings, dateTimeStrippedMarker)));
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }
    }
}
