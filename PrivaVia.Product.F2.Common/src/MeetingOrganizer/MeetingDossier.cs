/*
 * Maps a dossier added to a meeting dossiers bucket, with who added it, when, and a comment. The
 * added-by name is computed in SQL. The loaded dossier, its attachments and the users without
 * access are kept only in memory. The constructor creates empty attachment and user lists, so
 * HasSelectedDocuments and GetAttachmentById can run before loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MeetingDossier")]
    public class MeetingDossier
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "MeetingDossiersBucket_Id")]
        public long MeetingDossierBucketId { get; set; }

        public DateTime AddedOn { get; set; }

        /// <summary>
        /// Computed by the query, not stored: the adding user's title followed by the organisation
        /// title in parentheses, looked up through the membership id.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT TOP 1 (SELECT docTitle + ' (' + (select docTitle from doc where id=orgId) + ')' 
                                                    FROM [User] AS usr
                                                    JOIN Membership AS mbr 
                                                      ON usr.StaffId = mbr.StaffId
                                                   WHERE mbr.Id = AddedByMembership_Id)
                                      FROM Nodeparty")]
        public string AddedByName { get; set; }
        
        [Mapping(ColumnName = "AddedByMembership_Id")]
        public long AddedByMembershipId { get; set; }

        public string AddingComment { get; set; }

        [Mapping(ColumnName = "F2Dossier_NodeId")]
        public long DossierId { get; set; }

        /// <summary>
        /// The fields marked Ignored below are in-memory only and are not read from or written to
        /// the table.
        /// </summary>
        [Mapping(Field.Ignored)]
        public F2Dossier Dossier { get; set; }

        [Mapping(Field.Ignored)]
        public List<AttachmentDTO> Attachments { get; set; }

        [Mapping(Field.Ignored)]
        public List<string> UsersDontHaveAccess { get; set; }

        /// <summary>
        /// Checks only the top-level attachments; selections inside attached dossiers are not
        /// counted.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool HasSelectedDocuments => Attachments.Any(a => a.IsSelected);
        
        /// <summary>
        /// Searches depth-first: each attachment's own NodeId is checked first, and then its nested
        /// attachments if it is an attached dossier. The first match is returned, and null means no
        /// match at any depth.
        /// </summary>
        public AttachmentDTO GetAttachmentById(long id)
        {
            foreach (var attachment in Attachments)
            {
                if (attachment.NodeId == id)
                    return attachment;
                if (attachment is AttachedDossierDTO)
                {
                    AttachmentDTO foundAtt = ((AttachedDossierDTO)attachment).GetAttachmentById(id);
                    if (foundAtt != null)
                        return foundAtt;
                }
            }
            return null;
        }
        
        public MeetingDossier()
        {
            Attachments = new List<AttachmentDTO>();
            UsersDontHaveAccess = new List<string>();
        }
    }
}
