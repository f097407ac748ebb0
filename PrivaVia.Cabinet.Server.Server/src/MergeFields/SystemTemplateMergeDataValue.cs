/*
 * Renders system-template values as text: strings pass through, enumerables become comma-joined
 * element strings, and objects without their own ToString get a localized placeholder.
 */
using System.Collections;
using PrivaVia.Utility;
using PrivaVia.Utility.Types;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public class SystemTemplateMergeDataValue : MergeDataValueBase
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public SystemTemplateMergeDataValue(object value) : base(value)
        {
        }

        protected override string GetValueString(object value)
        {
            // Checked before IEnumerable because a string is itself enumerable and would otherwise
            // be split into characters.
            if (value is string v1)
                return v1;

            if (value is IEnumerable v2)
                return GetValueStringFromList(v2);

            var type = value.GetType();
            // When ToString just returns the type name, the object has no readable form, so the
            // localized "<complex type>" is shown.
            return type.ToString() != value.ToString()
                ? base.GetValueString(value)
                : _("<complex type>");
        }

        /// <summary>
        /// Every element is preceded by a comma, so [1, null] gives ",1" followed by "," and the
        /// localized "&lt;null&gt;"; an empty list gives "". Nested lists recurse.
        /// </summary>
        private string GetValueStringFromList(IEnumerable list)
        {
            var str = "";
            foreach (var value in list)
            {
                var convertedValueString = value == null ? _("<null>") : GetValueString(value);
                str += "," + convertedValueString;
            }

            return str;
        }
    }
}
