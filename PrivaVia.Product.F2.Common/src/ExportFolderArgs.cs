/*
 * Plain data carriers: DossierInfo pairs a node id with a title, and ExportDossiersFolderArgs
 * lists these with an Override flag and a folder type.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    public class DossierInfo
    {
        public long NodeId { get; set; }
        public string Title { get; set; }
    }

    public class ExportDossiersFolderArgs
    {
        public List<DossierInfo> DossierInfo { get; set; }

        public bool Override { get; set; }

        public Folder.FolderTypes FolderType { get; set; }
    }
}
