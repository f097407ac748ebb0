using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// The type of an index field By cSearch nonstandard means.
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// String fields may be analyzed, used as selectors, or both; the other kinds hold typed
        /// values.
        /// </summary>
        String, //May be analyzed and / or selector
        Date,
        DateTime,
        Long,
        Bool
    }
    
    /// <summary>
    /// A queryable index field as exposed to users.
    /// </summary>
    public class IndexFieldDTO
    {
        /// <summary>
        /// The fieldname to be used in as cSearch query string. Is <see cref="IndexField"/> in English, or maybe <see cref="IndexField"/>_<see cref="Language"/> if multiple languages is supported.
        /// </summary>
        public string UserFieldname { get; set; }

        /// <summary>
        /// The simple type of the field
        /// </summary>
        public FieldType Type { get; set; }

        /// <summary>
        /// The description. Is <see cref="IndexField"/>_Description in English, or maybe <see cref="IndexField"/>_<see cref="Language"/>_Description if multiple languages is supported.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Wrapper for the list of index fields.
    /// </summary>
    public class IndexFieldsDTO
    {
        public List<IndexFieldDTO> Fields { get; set; }
    }
}
