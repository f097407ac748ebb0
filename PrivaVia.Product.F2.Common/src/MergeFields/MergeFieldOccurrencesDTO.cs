/*
 * Merge field entry that keeps its key, type and description in the base class and lists each
 * occurrence separately. The constructor stores the given list reference as is, so passing null
 * leaves Occurrences null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MergeFields
{
    public class MergeFieldOccurrencesDTO : MergeFieldDTOBase
    {
        public List<MergeFieldOccurrenceDTO> Occurrences { get; set; }

        [System.Obsolete("For serialization only")]
        public MergeFieldOccurrencesDTO()
        {
            // Needed for serialization! Do not use...
        }

        public MergeFieldOccurrencesDTO(
            string key,
            MergeFieldType type,
            string localizedName,
            List<MergeFieldOccurrenceDTO> occurrences)
            : base(key, type, localizedName)
        {
            Occurrences = occurrences;
        }
    }
}
