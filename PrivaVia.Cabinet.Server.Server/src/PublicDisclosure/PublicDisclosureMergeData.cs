/*
 * Holds the input tree for merging public disclosure templates. Cases contain dossiers, and each
 * dossier holds its documents, requisitions and remarks. Every node pairs its creation arguments
 * and source F2 object with a Hashtable of merge values. Each constructor creates its empty child
 * lists, so callers can add to them right away. The MergeData tables and OrphanDossiers start as
 * null until they are set. PublicDisclosureMergeResult mirrors this tree and refers back to these
 * nodes.
 */
using System.Collections;
using System.Collections.Generic;
using Antlr4.StringTemplate;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Endorsement;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
   public class PublicDisclosureMergeData
    {
        public IList<Case> Cases { get; set; }
        /// <summary>
        /// A single Case that is not part of Cases; it holds dossiers placed outside any listed
        /// case.
        /// </summary>
        public Case OrphanDossiers { get; set; }
        /// <summary>
        /// Top-level merge values, kept apart from the per-case and per-dossier tables.
        /// </summary>
        public Hashtable MergeData { get; set; }

        public PublicDisclosureMergeData()
        {
            Cases = new List<Case>();
        }

        public class Case
        {
            public F2Case F2Case { get; set; }
            public Hashtable MergeData { get; set; }
            public List<Dossier> Dossiers { get; set; }

            public Case()
            {
                Dossiers = new List<Dossier>();
            }
        }

        public class Dossier
        {
            public CreatePublicDisclosureDossierArg Args { get; set; }
            public F2Dossier F2Dossier { get; set; }
            public Hashtable MergeData { get; set; }
            /// <summary>
            /// A second value table, kept apart from MergeData, for the dossier's title.
            /// </summary>
            public Hashtable MergeDataForTitle { get; set; }
            public IList<Document> Documents { get; set; }
            public IList<Requisition> Requisitions { get; set; }
            public IList<Remark> Remarks { get; set; }

            public Dossier()
            {
                Documents = new List<Document>();
                Requisitions = new List<Requisition>();
                Remarks = new List<Remark>();
            }
        }

        /// <summary>
        /// A PDF-backed item holding its title HTML, its merge values and the object it was built
        /// from, typed only as object.
        /// </summary>
        public class DossierItem
        {
            public CreatePublicDisclosureDossierItemArgs Args { get; set; }
            public PrivaVia.Product.F2.Common.Document PDFDocument { get; set; }
            public string TitleHtml { get; set; }
            
            public object SourceItem { get; set; }
            public Hashtable MergeData { get; set; }
        }
        
        public class Document
        {
            public CreatePublicDisclosureDocumentArg Args { get; set; }
            public PrivaVia.Product.F2.Common.Document F2Document { get; set; }
            public Hashtable MergeData { get; set; }
        }
        public class Requisition
        {
            public CreatePublicDisclosureRequisitionArg Args { get; set; }
            public PrivaVia.Cabinet.Server.Server.Requisition.Requisition F2Requisition { get; set; }
            public PrivaVia.Product.F2.Common.Document RequisitionPDF { get; set; }
            public Hashtable MergeData { get; set; }
        }
        public class Remark
        {
            public CreatePublicDisclosureRemarkArg Args { get; set; }
            public Endorsement.Endorsement F2Remark { get; set; }
            public PrivaVia.Product.F2.Common.Document EndorsementPDF { get; set; }
            public Hashtable MergeData { get; set; }
        }
    }
}
