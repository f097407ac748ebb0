/*
 * Represents an attached dossier as an attachment that contains further attachments, which may
 * themselves be dossiers and so form a tree.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class AttachedDossierDTO : AttachmentDTO
    {
        public List<AttachmentDTO> Attachments { get; set; }

        public override bool IsSelected
        {
            // Selection is derived: true when any child is selected, false for an empty list, and
            // the setter discards its value.
            get { return Attachments.Any(a => a.IsSelected); }
            set { }
        }

        /// <summary>
        /// Depth-first search by NodeId: each child is checked before its own children, and the
        /// first match wins. Null is returned when nothing in the whole subtree matches.
        /// </summary>
        public AttachmentDTO GetAttachmentById( long id )
        {
            foreach( var attachment in this.Attachments )
            {
                if( attachment.NodeId == id ) return attachment;

                if( attachment is AttachedDossierDTO )
                {
                    var foundAttachment = ( ( AttachedDossierDTO )attachment ).GetAttachmentById( id );
                    if( foundAttachment != null ) return foundAttachment;
                }
            }

            return null;
        }
    }
}
