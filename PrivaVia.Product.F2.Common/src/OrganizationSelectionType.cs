using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Different type of organizations
    /// </summary>
    [Flags]
    public enum OrganizationSelectionType
    {
        /// <summary>
        /// organizations with tpye ministry
        /// </summary>
        Ministry = 1,
        /// <summary>
        /// organizations with type authority
        /// </summary>
        Authority = 2,
        /// <summary>
        /// organizations with type access group
        /// </summary>
        AccessGroup = 4,
        /// <summary>
        /// organizations with type external party
        /// </summary>
        ExternalParty = 8,
        /// <summary>
        /// Normal and Private are plain bits like the others.
        /// </summary>
        Normal = 16,
        Private = 32,
        /// <summary>
        /// Type team organizations
        /// </summary>
        Teams = 64,
        /// <summary>
        /// All is 63, the bits 1 to 32 only. Teams at 64 is not included, so All combined with
        /// Teams is needed to select teams too.
        /// </summary>
        All = 63,
    }
}
