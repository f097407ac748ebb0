using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Result DTO for <see cref="DossierService.IsDossierShared(AreDossiersSharedArgs,System.Data.SqlClient.SqlTransaction)"/>.
    /// </summary>
    [Serializable]
    public class AreDossiersSharedResult
    {
        /// <summary>
        /// Gets or sets a list of results.
        /// </summary>
        /// <remarks>
        /// This list must not contain duplicate node ids.
        /// </remarks>
        public List<XmlSerializableKeyValuePair<long, bool>> IsDossierSharedResults { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreDossiersSharedResult"/> class.
        /// </summary>
        /// <remarks>
        /// This must be public with no parameters for serialization to work.
        /// </remarks>
        [Obsolete("For serialization only!")]
        public AreDossiersSharedResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreDossiersSharedResult"/> class.
        /// </summary>
        /// <param name="isDossierSharedResult">A list of results.</param>
        /// <remarks>
        /// The list must not contain duplicate node ids.
        /// </remarks>
        public AreDossiersSharedResult(List<XmlSerializableKeyValuePair<long, bool>> isDossierSharedResult)
        {
            // Null is refused; duplicate node ids are not checked here, so callers must keep the
            // list free of them.
            IsDossierSharedResults = isDossierSharedResult ?? throw new ArgumentNullException(nameof(isDossierSharedResult));
        }
    }
}
