using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Endorsements
{
    /// <summary>
    /// Endorsement as sent between client and server; the three user-name fields are filled in for
    /// display and are not written back.
    /// </summary>
    [Serializable]
    public class EndorsementDTO
    {
        public long Id { get; set; }

        public long NodeId { get; set; }

        public string Description { get; set; }

        public DateTime CreatedDate { get; set; }

        public int CreatedBy { get; set; }

        /// <summary>
        /// Filled when loading; ignored when saving.
        /// </summary>
        public string CreatedByUserName { get; set; } // computed field only - do not save

        public DateTime LastUpdated { get; set; }

        public int LastUpdatedBy { get; set; }

        public string LastUpdatedByUserName { get; set; } // computed field only - do not save

        /// <summary>
        /// Both seen fields stay null until someone marks the endorsement as seen.
        /// </summary>
        public DateTime? SeenDate { get; set; }

        public int? SeenBy { get; set; }

        public string SeenByUserName { get; set; } // computed field only - do not save

        public List<EndorsementTypeDTO> EndorsementTypes { get; set; }
    }
}
