/*
 * Holds the output of a public disclosure merge as a tree that mirrors PublicDisclosureMergeData.
 * Each node keeps a reference to its merge-data node and the HTML rendered for it. Constructors
 * create the empty child lists; the HTML strings and OrphanDossiers stay null until they are
 * filled in.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class PublicDisclosureMergeResult
    {
        public IList<Case> Cases { get; set; }
        /// <summary>
        /// A single Case outside Cases, matching PublicDisclosureMergeData.OrphanDossiers.
        /// </summary>
        public Case OrphanDossiers { get; set; }

        public PublicDisclosureMergeResult()
        {
            Cases = new List<Case>();
        }

        public class Case
        {
            public PublicDisclosureMergeData.Case MergeData { get; set; }
            /// <summary>
            /// Front page and title HTML are kept separately for each case; dossiers hold the same
            /// pair.
            /// </summary>
            public string FrontPageHtml { get; set; }
            public string TitleHtml{ get; set; }
            public IList<Dossier> Dossiers { get; set; }

            public Case()
            {
                Dossiers = new List<Dossier>();
            }
        }

        public class Dossier
        {
            public PublicDisclosureMergeData.Dossier MergeData { get; set; }
            public string FrontPageHtml { get; set; }
            public string TitleHtml { get; set; }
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

        public class Document
        {
            public PublicDisclosureMergeData.Document MergeData { get; set; }
            public string TitleHtml { get; set; }
        }

        public class Requisition
        {
            public PublicDisclosureMergeData.Requisition MergeData { get; set; }
            public string TitleHtml { get; set; }
        }

        public class Remark
        {
            public PublicDisclosureMergeData.Remark MergeData { get; set; }
            /// <summary>
            /// Remarks alone keep body HTML as well as title HTML.
            /// </summary>
            public string Html { get; set; }
            public string TitleHtml { get; set; }
        }
    }
}
