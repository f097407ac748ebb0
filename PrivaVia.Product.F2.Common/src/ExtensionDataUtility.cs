using PrivaVia.Database;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common
{
    public class ExtensionDataUtility
    {
        /// <summary>
        /// Finds the title for the <i>n</i>'th desired extension data field, given a list of extension search data mappings.
        /// </summary>
        /// <param name="extensionMapping">The mappings from <i>n</i>'th extensions to column names</param>
        /// <param name="fieldType">Type of the field to find.</param>
        /// <param name="fieldNumber">The index of the field in the set of all fields of the given type (index starts at 1).</param>
        /// <returns></returns>
        public static string FindExtensionDataTitle(List<ExtensionSearchDataMapping.ColumnMapping> extensionMapping, ExtensionSearchFieldReference.FieldTypeEnum fieldType, int fieldNumber)
        {
            // Null mappings and mappings without a field reference are skipped; when several
            // match, the first one wins.
            ExtensionSearchDataMapping.ColumnMapping foundMapping
                = extensionMapping
                .Where(m => m != null && m.FieldReference != null && m.FieldReference.FieldType == fieldType && m.FieldReference.FieldNumber == fieldNumber)
                .FirstOrDefault();
            // Prefers Title over ColumnName; the "{noext}" suffix is added to the lookup key
            // before localizing. Returns an empty string when no usable mapping exists.
            if (foundMapping == null)
                return "";
            else if (foundMapping.Title != null)
                return _(foundMapping.Title + "{noext}");
            else if (foundMapping.ColumnName != null)
                return _(foundMapping.ColumnName + "{noext}");
            else return "";
        }

        #region Localization *** DO NOT REMOVE, TO MAKE SURE TEXTS ARE EXTRACTED BY gettext.exe
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        #endregion
    }
}
