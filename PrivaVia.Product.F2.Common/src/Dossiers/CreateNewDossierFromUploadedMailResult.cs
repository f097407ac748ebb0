using System;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CreateNewDossierFromUploadedMailResult
    {
        public F2Dossier Dossier { get; set; }

        /// <summary>
        /// Default constructor needed for serialization.
        /// </summary>
        [Obsolete("Serialization")]
        public CreateNewDossierFromUploadedMailResult() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateNewDossierFromUploadedMailResult"/> class.
        /// </summary>
        /// <param name="dossier">The dossier created. Must not be <code>null</code>.</param>
        public CreateNewDossierFromUploadedMailResult(F2Dossier dossier)
        {
            // A result always carries a dossier; null is refused.
            Dossier = dossier ?? throw new ArgumentNullException(nameof(dossier));
        }
    }
}
