using System;

namespace PrivaVia.Product.F2.Common.NodeChanged
{
    /// <summary>
    /// Object containing information about one change of a Node.
    /// </summary>
    public class NodeChangedInfoDTO
    {
        public DateTime ChangedDate { get; set; }

        /// <summary>
        /// Nullable, so a change can be recorded without a known user id.
        /// </summary>
        public int? ChangedByUserId { get; set; }

        public string ChangedByUserName { get; set; }
    }
}
