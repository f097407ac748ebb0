using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as DTO.
    /// </summary>
    public sealed class UnitDTO
    {

        /// <summary>
        /// Gets or sets docId.
        /// </summary>
        public int DocId { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets location.
        /// </summary>
        public string Location { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public UnitDTO()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public UnitDTO(int docId, string name, string location)
        {
            DocId = docId;
            // Name and location must be non-null, but an empty string passes. DocId is not
            // range-checked.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Location = location ?? throw new ArgumentNullException(nameof(location));
        }
    }
}
