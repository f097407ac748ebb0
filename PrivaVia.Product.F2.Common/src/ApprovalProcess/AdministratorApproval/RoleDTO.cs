using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as DTO.
    /// </summary>
    public sealed class RoleDTO
    {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets privileges in string format.
        /// </summary>
        public string Privileges { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RoleDTO()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public RoleDTO(int id, string name, string privileges)
        {
            Id = id;
            // Name and privileges must be non-null, but an empty string is accepted. Privileges is
            // one string, not a list.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Privileges = privileges ?? throw new ArgumentNullException(nameof(privileges));
        }
    }
}
