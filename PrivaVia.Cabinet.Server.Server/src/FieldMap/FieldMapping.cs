/*
 * Holds one resolved mapping: the candidate source fields, the ordered rules that choose among
 * them, the key the chosen value is written to, and whether the source keys are removed
 * afterwards.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap
{
    using System.Collections.Generic;

    using PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing;

    public class FieldMapping
    {
        public FieldMapping(string resultingKeys, bool removeOriginalKeys, List<MappingFieldDefinition> relatedKeys, List<RuleDefinition> rules)
        {
            this.ResultingKey = resultingKeys;
            this.RemoveOriginalKeys = removeOriginalKeys;
            this.RelatedKeys = relatedKeys;
            this.Rules = rules;
        }

        public string ResultingKey { get; set; }

        public bool RemoveOriginalKeys { get; set; }

        public List<MappingFieldDefinition> RelatedKeys { get; set; }

        public List<RuleDefinition> Rules { get; set; }
    }
}
