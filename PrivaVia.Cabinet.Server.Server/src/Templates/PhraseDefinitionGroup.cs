/*
 * Maps one PhraseDefinitionGroup row, linking a phrase through PhraseId to a single group id; a
 * phrase has one row per group.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    [Relation("PhraseDefinitionGroup")]
    public class PhraseDefinitionGroup
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public int PhraseId { get; set; }

        public int EnumTypeItemId { get; set; }
    }
}
