/*
 * Maps a row of the PhraseDefinition table, a named phrase whose content lives in a document node,
 * and turns it into DTOs. The editor's user name, the active document's id and version, and the
 * comma list of group ids are filled by SQL subqueries when the row is read. GroupEnumIds is then
 * parsed from that list by PhraseDefinitionHandler's read hooks. Both ToDTO methods share one
 * initializer, and the version-info variant also converts archived versions using this phrase's
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Templates;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    [Relation("PhraseDefinition")]
    public class PhraseDefinition
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public string Name { get; set; }

        public long PhraseDocumentNodeId { get; set; }

        public string Description { get; set; }

        public int Version { get; set; }

        public DateTime LastUpdated { get; set; }

        public int LastUpdatedBy { get; set; }

        /// <summary>
        /// Looked up from the [user] row whose UserId equals LastUpdatedBy; DTOs and conflict
        /// messages show this name rather than the numeric id.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT DocTitle 
                FROM [user] 
               WHERE UserId = PhraseDefinition.LastUpdatedBy")]
        public string LastUpdatedByUserName { get; set; }

        /// <summary>
        /// Follows the stored node id to its Documents row with Active = 1, so this id changes
        /// whenever another document version becomes active while PhraseDocumentNodeId stays fixed.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT DocumentId 
                FROM Documents 
               WHERE NodeId = PhraseDefinition.PhraseDocumentNodeId 
                 AND Active = 1")]
        public long PhraseDocumentId { get; set; }

        [Mapping(Field.Derived, Sql = @"SELECT Version
                FROM Documents
               WHERE NodeId = PhraseDefinition.PhraseDocumentNodeId 
                 AND Active = 1")]
        public short PhraseDocumentVersion { get; set; }

        /// <summary>
        /// Joins the group ids in PhraseDefinitionGroup.Id order: rows 3 and 7 give ',3,7', and
        /// STUFF removes the first character, leaving '3,7'. With no group rows the result is NULL.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"STUFF(
  (SELECT ',' + CONVERT(VARCHAR(10), EnumTypeItemId)
     FROM PhraseDefinitionGroup
    WHERE PhraseId = PhraseDefinition.Id
    ORDER BY PhraseDefinitionGroup.Id
      FOR XML PATH('')),
  1, 1, '')")]
        public string GroupEnumIdStrings { get; set; }

        /// <summary>
        /// Null after a read when the phrase has no groups; the read hooks fill it by splitting
        /// GroupEnumIdStrings.
        /// </summary>
        [Mapping(Field.Derived)]
        public List<int> GroupEnumIds { get; set; }

        /// <summary>
        /// Fills the fields common to both DTO kinds; a null GroupEnumIds becomes an empty list,
        /// and LastUpdatedBy receives the user name, not the id.
        /// </summary>
        private void InitializeDTO(PhraseDefinitionDTO dto)
        {
            dto.Id = Id;
            dto.Name = Name;
            dto.Description = Description;
            dto.GroupEnumIds = GroupEnumIds ?? new List<int>();
            dto.Version = Version;
            dto.LastUpdated = LastUpdated;
            dto.LastUpdatedBy = LastUpdatedByUserName;
            dto.PhraseDocumentNodeId = PhraseDocumentNodeId;
            dto.PhraseDocumentId = PhraseDocumentId;
            dto.PhraseDocumentVersion = PhraseDocumentVersion;
        }

        public PhraseDefinitionDTO ToDTO()
        {
            var result = new PhraseDefinitionDTO();
            InitializeDTO(result);
            return result;
        }

        public PhraseDefinitionWithVersionInfoDTO ToDTOWithVersionInfo(List<PhraseDefinitionVersion> previousVersions)
        {
            var result = new PhraseDefinitionWithVersionInfoDTO();
            InitializeDTO(result);
            // A null previousVersions leaves PreviousVersions null; each archived version takes
            // its Name from this phrase, because version rows store no name.
            result.PreviousVersions = previousVersions?.Select(v => v.ToDTO(this)).ToList();
            return result;
        }
    }
}
