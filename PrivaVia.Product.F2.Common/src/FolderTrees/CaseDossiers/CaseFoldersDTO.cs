/*
 * Holds a list of case dossier folder items along with a LastUpdated time. The constructor starts
 * with an empty list, so Folders is not null.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers
{
    public class CaseFoldersDTO
    {
        public DateTime LastUpdated { get; set; }

        public List<CaseDossiersFolderItem> Folders { get; set; }

        public CaseFoldersDTO()
        {
            Folders = new List<CaseDossiersFolderItem>();
        }
    }
}
