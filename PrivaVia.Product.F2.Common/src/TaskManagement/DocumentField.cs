/*
 * Wraps a document reference for a task. It is built either from a loaded document, or from the
 * node, the parent dossier and the editor name when no document is available.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class DocumentField
{
    public Document Document { get; set; }
    public string LastUpdatedBy { get; set; }
    public bool DocumentUnavailable => Document == null;
    public Int64 DossierId { get; set; }
    public Int64 NodeId { get; set; }

    protected DocumentField() { }

    /// <summary>
    /// A null document throws here because NodeId is read from it; DossierId stays 0.
    /// </summary>
    public static DocumentField FromDocument(Document document)
    {
        return new DocumentField
        {
            Document = document,
            NodeId = document.NodeId
        };
    }

    public static DocumentField FromResponsible(long documentNodeId, long parentDossierId, string lastUpdatedBy)
    {
        return new DocumentField
        {
            NodeId = documentNodeId,
            DossierId = parentDossierId,
            LastUpdatedBy = lastUpdatedBy
        };
    }
}
