/*
 * Describes a layout action for display: its texts, a Visible value held as a string, validations,
 * the record type it targets, and web push and pending async flags.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class LayoutActionDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Visible { get; set; }
        public string Description { get; set; }
        public bool IsWebPushAction { get; set; }
        public List<StateValidationDTO> Validations { get; set; }
        public string RecordType { get; set; }
        public string ButtonText { get; set; }
        public bool PendingAsync { get; set; }
    }
}
