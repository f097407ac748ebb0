/*
 * Reads, replaces and deletes the PhraseDefinitionGroup rows that tie a phrase to its group ids.
 * SaveGroups replaces the whole set, so callers pass the complete list every time.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class PhraseDefinitionGroupHandler
    {
        private GenericHandler<PhraseDefinitionGroup> handler;

        public PhraseDefinitionGroupHandler()
        {
            handler = new GenericHandler<PhraseDefinitionGroup>();
        }

        public List<PhraseDefinitionGroup> GetGroupsForPhrase(int phraseId)
        {
            return handler.Read("PhraseId = @phraseId", new
            {
                phraseId = phraseId
            });
        }

        public void DeleteGroupsForPhrase(int phraseId)
        {
            // The phrase id binds positionally to @param1, removing every group row of the phrase
            // in one statement.
            handler.Delete("PhraseId = @param1", phraseId);
        }

        public List<int> GetGroupEnumTypeItemIds(int phraseId)
        {
            return GetGroupsForPhrase(phraseId).Select(p => p.EnumTypeItemId).ToList();
        }

        /// <summary>
        /// Deletes every existing row one by one before inserting, so a null input clears all
        /// groups and returns an empty list. Duplicate ids become duplicate rows. Rows get rising
        /// auto-increment ids, so GroupEnumIdStrings reads them back in the order given here.
        /// </summary>
        public List<int> SaveGroups(int phraseId, IEnumerable<int> groupEnumTypeItemIds)
        {
            var groups = GetGroupsForPhrase(phraseId);

            groups.ForEach(g => handler.Delete(g));

            if (groupEnumTypeItemIds == null)
                return new List<int>();

            foreach (var groupEnumTypeItemId in groupEnumTypeItemIds)
            {
                var group = new PhraseDefinitionGroup
                {
                    PhraseId = phraseId,
                    EnumTypeItemId = groupEnumTypeItemId
                };
                handler.Create(group);
            }

            return groupEnumTypeItemIds.ToList();
        }
    }
}
