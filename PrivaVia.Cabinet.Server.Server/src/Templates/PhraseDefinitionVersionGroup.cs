/*
 * Maps one PhraseDefinitionVersionGroup row, linking an archived phrase version through
 * PhraseVersionId to a single group id.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    [Relation("PhraseDefinitionVersionGroup")]
    public class PhraseDefinitionVersionGroup
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public int PhraseVersionId { get; set; }

        public int EnumTypeItemId { get; set; }
    }
}
