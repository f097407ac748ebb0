/*
 * Wraps a list of merge fields whose items may be MergeFieldDTO or MergeFieldOccurrencesDTO, since
 * both derive from MergeFieldDTOBase.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MergeFields
{
    public class MergeFieldsDTO
    {
        public List<MergeFieldDTOBase> MergeFields { get; set; }

        [System.Obsolete("For serialization only")]
        public MergeFieldsDTO()
        {
            // Needed for serialization! Do not use...
        }

        public MergeFieldsDTO(List<MergeFieldDTOBase> mergeFields)
        {
            MergeFields = mergeFields;
        }
    }
}
