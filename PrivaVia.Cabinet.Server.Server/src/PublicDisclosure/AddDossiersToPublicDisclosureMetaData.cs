using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    /// <summary>
    /// Metadata related to adding new dossiers to public disclosure
    /// </summary>
    public class AddDossiersToPublicDisclosureMetaData
    {
        /// <summary>
        /// Time applied as LastUpdated or Finished when the dossiers are added, so every record
        /// touched in one action shares a single timestamp.
        /// </summary>
        public DateTime ActionTime { get; set; }

        /// <summary>
        /// User id stored with ActionTime on the records this action changes.
        /// </summary>
        public int ActionUserId { get; set; }

        /// <summary>
        /// Contains data related to the public disclosure
        /// </summary>
        public PublicDisclosure CurrentPD { get; set; }

        /// <summary>
        /// List with all the existing dossiers inside the current public disclosure
        /// </summary>
        public List<PublicDisclosureDossier> ExistingDossiersOnPD { get; set; }

        /// <summary>
        /// List with all the dossiers that were passed to the service
        /// </summary>
        public F2DossierSearchResult Dossiers { get; set; }

        /// <summary>
        /// List with all the new docs that need to be part of the PD
        /// </summary>
        public List<Document> AddedDocsForPD { get; set; }

        /// <summary>
        /// List with all the docs that have the same mothers with the duplicated docs
        /// </summary>
        public Dictionary<PublicDisclosureService.FileExtensionMD5, long> DuplicateGroupMotherDocs { get; set; }

        /// <summary>
        /// List with all existing documents inside a PD that have a potential to have
        /// a mother document and thus will be used to established duplications
        /// </summary>
        public List<PublicDisclosureDocument> PotentialMotherPDDocs{ get; set; }
    }
}
