/*
 * Maps an archived snapshot of a phrase definition, one row per saved version, in the
 * PhraseDefinitionVersion table. Unlike PhraseDefinition, it stores one exact document id, so the
 * node id and document version are looked up from that row and never move to a newer document.
 * Group ids come from PhraseDefinitionVersionGroup through the same comma-list subquery and
 * read-hook parsing as the live phrase.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Templates;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    [Relation("PhraseDefinitionVersion")]
    public class PhraseDefinitionVersion
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public int PhraseId { get; set; }

        /// <summary>
        /// Points at one specific Documents row, fixing the content this version refers to.
        /// </summary>
        public long PhraseDocumentId { get; set; }

        public string Description { get; set; }

        public int Version { get; set; }

        public DateTime LastUpdated { get; set; }

        public int LastUpdatedBy { get; set; }

        /// <summary>
        /// Resolved from the [user] row matching LastUpdatedBy.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT DocTitle 
                FROM [user] 
               WHERE UserId = PhraseDefinitionVersion.LastUpdatedBy")]
        public string LastUpdatedByUserName { get; set; }

        /// <summary>
        /// Both this and PhraseDocumentVersion are read from the same Documents row named by
        /// PhraseDocumentId.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT NodeId
                FROM Documents 
               WHERE DocumentId = PhraseDefinitionVersion.PhraseDocumentId")]
        public long PhraseDocumentNodeId { get; set; }

        [Mapping(Field.Derived, Sql = @"SELECT Version
                FROM Documents
               WHERE DocumentId = PhraseDefinitionVersion.PhraseDocumentId")]
        public short PhraseDocumentVersion { get; set; }

        /// <summary>
        /// Same construction as the live phrase: group rows 3 and 7 give '3,7', and no rows give
        /// NULL.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"STUFF(
  (SELECT ',' + CONVERT(VARCHAR(10), EnumTypeItemId)
     FROM PhraseDefinitionVersionGroup
    WHERE PhraseVersionId = PhraseDefinitionVersion.Id
    ORDER BY PhraseDefinitionVersionGroup.Id
      FOR XML PATH('')),
  1, 1, '')")]
        public string GroupEnumIdStrings { get; set; }

        /// <summary>
        /// Null after a read when the version has no groups; filled by
        /// PhraseDefinitionVersionHandler's read hooks.
        /// </summary>
        [Mapping(Field.Derived)]
        public List<int> GroupEnumIds { get; set; }

        /// <summary>
        /// The phrase supplies the Name, which version rows do not store; a null GroupEnumIds
        /// becomes an empty list.
        /// </summary>
        public PhraseVersionDTO ToDTO(PhraseDefinition phrase)
        {
            var result = new PhraseVersionDTO()
            {
                Id = Id,
                Name = phrase.Name,
                Description = Description,
                GroupEnumIds = GroupEnumIds ?? new List<int>(),
                LastUpdated = LastUpdated,
                LastUpdatedBy = LastUpdatedByUserName,
                Version = Version,
                PhraseDocumentId = PhraseDocumentId,
                PhraseDocumentNodeId = PhraseDocumentNodeId,
                PhraseDocumentVersion = PhraseDocumentVersion
            };

            return result;
        }
    }
}
