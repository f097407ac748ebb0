/*
 * Reads, replaces and deletes the group rows of archived phrase versions, keyed by version id. It
 * mirrors PhraseDefinitionGroupHandler: SaveGroups deletes every existing row for the version
 * before inserting the full new set.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class PhraseDefinitionVersionGroupHandler
    {
        private GenericHandler<PhraseDefinitionVersionGroup> handler;

        public PhraseDefinitionVersionGroupHandler()
        {
            handler = new GenericHandler<PhraseDefinitionVersionGroup>();
        }

        public List<PhraseDefinitionVersionGroup> GetGroupsForPhraseVersion(int phraseVersionId)
        {
            return handler.Read("PhraseVersionId = @phraseVersionId", new
            {
                phraseVersionId = phraseVersionId
            });
        }

        /// <summary>
        /// Returns every group row of every version, not the versions themselves.
        /// </summary>
        public List<PhraseDefinitionVersionGroup> GetAllVersions()
        {
            return handler.ReadAll();
        }

        public void DeleteGroupsForPhraseVersion(int phraseVersionId)
        {
            // The version id binds positionally to @param1, removing all group rows of that
            // version.
            handler.Delete("PhraseVersionId = @param1", phraseVersionId);
        }

        public List<int> GetGroupEnumTypeItemIds(int phraseVersionId)
        {
            return GetGroupsForPhraseVersion(phraseVersionId).Select(p => p.EnumTypeItemId).ToList();
        }

        /// <summary>
        /// A null input leaves the version with no groups and returns an empty list. Each id,
        /// duplicates included, becomes its own row in input order, and the returned list mirrors
        /// the input.
        /// </summary>
        public List<int> SaveGroups(int phraseVersionId, IEnumerable<int> groupEnumTypeItemIds)
        {
            var groups = GetGroupsForPhraseVersion(phraseVersionId);

            groups.ForEach(g => handler.Delete(g));

            if (groupEnumTypeItemIds == null)
                return new List<int>();

            foreach (var groupEnumTypeItemId in groupEnumTypeItemIds)
            {
                var group = new PhraseDefinitionVersionGroup
                {
                    PhraseVersionId = phraseVersionId,
                    EnumTypeItemId = groupEnumTypeItemId
                };
                handler.Create(group);
            }

            return groupEnumTypeItemIds.ToList();
        }
    }
}
