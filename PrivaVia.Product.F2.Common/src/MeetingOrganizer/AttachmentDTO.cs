/*
 * Forms the abstract base for document and dossier attachments; the XmlInclude attributes let
 * XmlSerializer write and read both subtypes through this base type.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [XmlInclude(typeof(DocumentDTO))]
    [XmlInclude(typeof(AttachedDossierDTO))]
    public abstract class AttachmentDTO
    {
        public long NodeId { get; set; }

        public string Title { get; set; }
        public string OriginalTitle { get; set; }
        
        public abstract bool IsSelected { get; set; }

        public int? DisplayIndex { get; set; }
             
        public int? DecoupledDisplayIndex { get; set; }
             

        public string DisplayIndexKey()
        {
            // Pads the index to six digits so text order matches numeric order, e.g. 42 gives
            // "000042". A missing index gives "000000", the same key as index 0.
            return this.DisplayIndex.HasValue ? this.DisplayIndex.Value.ToString("000000") : "000000";
        }
    }
}
