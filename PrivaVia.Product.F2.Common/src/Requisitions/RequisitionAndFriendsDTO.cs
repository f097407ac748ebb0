/*
 * Bundles a requisition export with its dossier export, an original dossier export and a list of
 * attached document strings.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionAndFriendsDTO
    {
        public RequisitionExportXml Requisition { get; set; }
        public DossierExportXml Dossier { get; set; }
        public DossierExportXml OriginalDossier { get; set; }
        public List<String> AttachedDocuments { get; set; }

        /// <summary>
        /// The list starts empty so callers can add to it without a null check.
        /// </summary>
        public RequisitionAndFriendsDTO()
        {
            AttachedDocuments = new List<string>();
        }

    }
}
