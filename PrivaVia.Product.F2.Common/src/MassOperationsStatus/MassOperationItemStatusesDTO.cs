/*
 * Wraps a list of item statuses and derives views from it. The filter methods each return a new
 * wrapper around a new list of the same item objects. Warnings and database ids are recomputed
 * from Value on every enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Product.F2.Common.MassOperationsStatus
{
    public class MassOperationItemStatusesDTO
    {
        public List<MassOperationItemStatusDTO> Value { get; set; }

        /// <summary>
        /// True as soon as any item carries a non-empty warning message.
        /// </summary>
        public bool HasWarnings => WarningMessages.Any();

        /// <summary>
        /// Items without a database id are skipped, so the sequence can be shorter than Value.
        /// </summary>
        public IEnumerable<long> ItemDbIds => Value.Where(itemStatus => itemStatus.ItemDBId.HasValue).Select(itemStatus => itemStatus.ItemDBId.Value);

        public IEnumerable<string> WarningMessages => Value.Where(itemStatus => !itemStatus.WarningMessage.IsNullOrEmpty()).Select(itemStatus => itemStatus.WarningMessage);
        
        public MassOperationItemStatusesDTO()
        {
        }

        public MassOperationItemStatusesDTO(List<MassOperationItemStatusDTO> itemStatuses)
        {
            Value = itemStatuses;
        }
        /// <summary>
        /// Items whose State is null or Failed are left out.
        /// </summary>
        public MassOperationItemStatusesDTO GetSuccessful() => new MassOperationItemStatusesDTO(
            Value.Where(itemStatus => itemStatus.State == MassOperationItemStatusDTO.ItemState.Success)
                .ToList());

        /// <summary>
        /// The type filters below work the same way, each matching one ItemTypes value.
        /// </summary>
        public MassOperationItemStatusesDTO GetDossierStatuses() => new MassOperationItemStatusesDTO(
            Value.Where(itemStatus => itemStatus.ItemType == MassOperationItemStatusDTO.ItemTypes.Dossier).ToList());
        public MassOperationItemStatusesDTO GetRequisitionStatuses() => new MassOperationItemStatusesDTO(
            Value.Where(itemStatus => itemStatus.ItemType == MassOperationItemStatusDTO.ItemTypes.Requisition).ToList());

        public MassOperationItemStatusesDTO GetCaseStatuses() => new MassOperationItemStatusesDTO(
            Value.Where(itemStatus => itemStatus.ItemType == MassOperationItemStatusDTO.ItemTypes.Case).ToList());
    }
}
