/*
 * Describes one document in a task document group: title, PDF status, node ids, last update and
 * access flags. These are the fields SelfServiceTaskDocumentViewItem exposes, minus Group and
 * Type.
 */
using System;
using PrivaVia.PdfGenerator.Common.Domain;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideDocumentInfo
    {
        public string Title { get; set; }

        public PdfStatusType PdfStatus { get; set; }

        public long NodeId { get; set; }

        public DateTime? LastUpdated { get; set; }

        public long? DossierNodeId { get; set; }


        public bool IsDossierDocument { get; set; }

        public bool NoAccess { get; set; }

}
}
