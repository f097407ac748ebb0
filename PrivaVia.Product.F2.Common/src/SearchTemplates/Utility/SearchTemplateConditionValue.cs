/*
 * Abstract base for one condition in a search template. It holds the title, id and watermark, and
 * leaves the SQL text, parameter values, copying, clearing and diff text to each subtype. The
 * XmlInclude list lets XmlSerializer read and write all six listed subtypes through a base
 * reference.
 */
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    [XmlInclude(typeof(SearchTemplateBoolConditionValue))]
    [XmlInclude(typeof(SearchTemplateDateConditionValue))]
    [XmlInclude(typeof(SearchTemplateEnumConditionValue))]
    [XmlInclude(typeof(SearchTemplateIntConditionValue))]
    [XmlInclude(typeof(SearchTemplateStringConditionValue))]
    [XmlInclude(typeof(SearchTemplateDecimalConditionValue))]
    public abstract class SearchTemplateConditionValue
    {
        /// <summary>
        /// Localization delegate, set once in the static constructor and used for the From and To
        /// labels.
        /// </summary>
        private static readonly LocalizeFormatDelegate _;

        static SearchTemplateConditionValue()
        {
            _ = FileLocalizer.Default.Localize;
        }

        public string Title { get; set; }
        public string Id { get; set; }

        public string Watermark { get; set; }

        public abstract string GenerateSQL(string templateColumnIdentity, string columnDataSource);
        public abstract void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters);

        public abstract SearchTemplateConditionValue Copy();

        public abstract void Clear();
        public abstract bool HasCondition();
        protected abstract string GetDiffValue();

        /// <summary>
        /// Builds the title, then ": ", then the subtype's diff value; the tuple, and so
        /// GetDiffValue, is computed twice.
        /// </summary>
        public string DiffRepresentation() => TupleDiffRepresentation().Item1 + TupleDiffRepresentation().Item2;

        public (string, string) TupleDiffRepresentation() => (Title + ": ", GetDiffValue());

        public abstract SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other);

        /// <summary>
        /// A null bound is left out. Only from gives "From: x", both give "From: x - To: y", and
        /// neither gives an empty string.
        /// </summary>
        protected string AsFromTo<T>(T from, T to)
        {
            var tmp = "";
            var fromIsNotNull = from != null;
            var toIsNotNull = to != null;

            if (fromIsNotNull)
                tmp += _("From: {0}", from);
            if (fromIsNotNull && toIsNotNull)
                tmp += " - ";
            if (toIsNotNull)
                tmp += _("To: {0}", to);

            return tmp;
        }

    }
}
