/*
 * Flattens a parsed mapping definition into two lookups. FieldMappings maps each source field key
 * to the FieldMapping of its group, and DateFormats maps field keys to their date formats. All
 * keys of one MappingFields group share the same field list, resulting key and the enclosing
 * mapping's rules.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap
{
    using System.Collections.Generic;
    using PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing;

    public class FieldMappingContainers
    {
        public Dictionary<string, FieldMapping> FieldMappings { get; set; }

        public Dictionary<string, DateFormat> DateFormats { get; set; }

        public FieldMappingContainers(FieldMappingDefinition def)
        {
            this.FieldMappings = new Dictionary<string, FieldMapping>();
            this.DateFormats = new Dictionary<string, DateFormat>();

            foreach (var mapping in def.Mappings)
            {
                foreach (var fieldsDefinition in mapping.MappingFieldsDefs)
                {
                    foreach (var fieldDefinition in fieldsDefinition.MappingFields)
                    {
                        // Dictionary.Add throws on a repeated key, so a field key may appear in
                        // only one MappingFields group per definition.
                        this.FieldMappings.Add(
                            fieldDefinition.Key,
                            new FieldMapping(
                                fieldsDefinition.ResultingKey,
                                fieldsDefinition.RemoveOriginalKeys,
                                fieldsDefinition.MappingFields,
                                mapping.Rules));
                    }
                }
            }

            foreach (var d in def.DateFormats)
            {
                // Date formats with an empty key are skipped, and for a repeated key the first one
                // is kept.
                if (!string.IsNullOrEmpty(d.Key) && !this.DateFormats.ContainsKey(d.Key))
                    this.DateFormats.Add(d.Key, new DateFormat(d.InFormat, d.OutFormat));
            }
        }
    }
}
