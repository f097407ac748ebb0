using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.MergeFields
{
    /// <summary>
    /// XmlInclude lets the XML serializer write and read both subclasses where the base type is
    /// declared, such as MergeFieldsDTO.MergeFields; a new subclass must be listed here too.
    /// </summary>
    [XmlInclude(typeof(MergeFieldDTO))]
    [XmlInclude(typeof(MergeFieldOccurrencesDTO))]
    public abstract class MergeFieldDTOBase
    {
        /// <summary>
        /// Key may be shared by several fields, so it must not be used as a unique identifier;
        /// Description is the unique one.
        /// </summary>
        public string Key { get; set; }

        public MergeFieldType Type { get; set; }

        /// <summary>
        /// The description must be unique. This was not the case
        /// with the Key property, rendering drop-down selection, sorting, etc., faulty,
        /// as many properties would get the same label, description and sorting order
        /// when rendering the institution field in the merge fields dialog.
        /// </summary>
        public string Description { get; set; }

        [System.Obsolete("For serialization only")]
        protected MergeFieldDTOBase()
        {
            // Needed for serialization! Do not use...
        }

        protected MergeFieldDTOBase(string key, MergeFieldType type, string description)
        {
            Key = key;
            Type = type;
            Description = description;
        }
    }

    /// <summary>
    /// Merge field with one value.
    /// </summary>
    public class MergeFieldDTO : MergeFieldDTOBase
    {
        public string Path { get; set; }

        public string Value { get; set; }

        public string ValueType { get; set; }

        [System.Obsolete("For serialization only")]
        public MergeFieldDTO()
        {
            // Needed for serialization! Do not use...
        }

        /// <summary>
        /// The localized name becomes the field's Description, which must be unique.
        /// </summary>
        public MergeFieldDTO(
            string key,
            string path,
            string value,
            string valueType,
            MergeFieldType type,
            string localizedName)
            : base(key, type, localizedName)
        {
            Path = path;
            Value = value;
            ValueType = valueType;
        }
    }
}
