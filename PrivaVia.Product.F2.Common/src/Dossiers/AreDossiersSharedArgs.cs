using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Argument DTO for <see cref="DossierService.IsDossierShared(AreDossiersSharedArgs,System.Data.SqlClient.SqlTransaction)"/>.
    /// </summary>
    [Serializable]
    public class AreDossiersSharedArgs
    {
        /// <summary>
        /// Gets or sets the list of dossier node ids.
        /// </summary>
        public List<long> DossierNodeIds { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreDossiersSharedArgs"/> class.
        /// </summary>
        /// <remarks>
        /// This must be public with no parameters for serialization to work.
        /// </remarks>
        [Obsolete("For serialization only!")]
        public AreDossiersSharedArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreDossiersSharedArgs"/> class.
        /// </summary>
        /// <param name="dossierNodeIds">The dossier node ids.</param>
        public AreDossiersSharedArgs(List<long> dossierNodeIds)
        {
            // Null is refused here; an empty list is accepted.
            DossierNodeIds = dossierNodeIds ?? throw new ArgumentNullException(nameof(dossierNodeIds));
        }
    }
}
