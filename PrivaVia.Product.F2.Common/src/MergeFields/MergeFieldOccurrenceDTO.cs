/*
 * Carries one occurrence of a merge field: its path, value, value type and MergeFieldType.
 * MergeFieldOccurrencesDTO groups several of these under one key. The constructor copies all four
 * arguments unchanged.
 */
namespace PrivaVia.Product.F2.Common.MergeFields
{
    public class MergeFieldOccurrenceDTO
    {
        public string Path { get; set; }

        public string Value { get; set; }

        public string ValueType { get; set; }

        public MergeFieldType Type { get; set; }

        [System.Obsolete("For serialization only")]
        public MergeFieldOccurrenceDTO()
        {
            // Needed for serialization! Do not use...
        }

        public MergeFieldOccurrenceDTO(
            string path,
            string value,
            string valueType,
            MergeFieldType type)
        {
            Path = path;
            Value = value;
            ValueType = valueType;
            Type = type;
        }
    }
}
