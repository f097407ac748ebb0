/*
 * Rewrites a dictionary of field values using the mapping set loaded for a key. TransformFieldData
 * reads from a Hashtable copy. For each input key covered by a mapping, GetMappedKey chooses which
 * related key supplies the value for the ResultingKey, and keys with a date format are rewritten
 * in place. Then original keys are removed where the mapping asks for it, and the queued resulting
 * keys are added or overwritten. The same rows dictionary is changed and returned.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing;
    using PrivaVia.Product.F2.Common;

    public static class FieldMappingHelper
    {
        /// <summary>
        /// Without a mapping set for key, rows come back unchanged. Take rows A="" and B="x",
        /// mapped to Name with RemoveOriginalKeys and no rules. GetMappedKey picks B because A is
        /// empty, and Name is queued as x. A and B are then removed, leaving only Name=x.
        /// </summary>
        public static Dictionary<string, object> TransformFieldData(Dictionary<string, object> rows, HashSet<string> conditions = null, string key = "FieldData")
        {
            FieldMappingContainers mappingContainer = new FieldMappingParsing.FieldMappingParser().GetFieldDataMapping(key);
            if (mappingContainer == null)
            {
                return rows;
            }

            // fieldData mirrors rows and is what mapping decisions read. CleanUpRows removes keys
            // from both, and AddNewRows uses it to tell an overwrite from an add.
            Hashtable fieldData = new Hashtable();

            foreach (KeyValuePair<string, object> variable in rows)
            {
                if (variable.Key != null && !fieldData.ContainsKey(variable.Key))
                {
                    fieldData.Add(variable.Key, variable.Value);
                }
            }

            Dictionary<string, KeyValuePair<string, string>> rowsToBeAdded = new Dictionary<string, KeyValuePair<string, string>>();
            string usedKey = null;
            // Iterates a snapshot of the keys because rows is written inside the loop.
            List<string> keysToCheck = new List<string>(rows.Keys);

            foreach (var key1 in keysToCheck)
            {
                if (key1 == null)
                {
                    continue;
                }

                usedKey = null;

                if (mappingContainer.FieldMappings.ContainsKey(key1))
                {
                    // GetMappedKey depends only on the mapping, not on key1, so every source key
                    // of one group selects the same related key.
                    usedKey = GetMappedKey(fieldData, mappingContainer.FieldMappings[key1], conditions);
                }

                if (usedKey != null)
                {
                    string resultingKey = mappingContainer.FieldMappings[key1].ResultingKey;
                    // A resulting key is queued once. Its value comes from the chosen key but is
                    // formatted with the date format registered for the resulting key.
                    if (!rowsToBeAdded.ContainsKey(resultingKey))
                    {
                        rowsToBeAdded.Add(resultingKey, new KeyValuePair<string, string>(resultingKey, GetFormatForKey(fieldData, usedKey, resultingKey, mappingContainer.DateFormats)));
                    }
                }

                // This reformatting is independent of any mapping and runs before CleanUpRows,
                // which may still remove the key.
                if (mappingContainer.DateFormats.ContainsKey(key1))
                {
                    rows[key1] = GetFormatForKey(fieldData, key1, key1, mappingContainer.DateFormats);
                }
            }

            // Removal runs before additions, so a resulting key equal to a removed original is
            // added back with the mapped value.
            CleanUpRows(rows, fieldData, mappingContainer.FieldMappings);

            AddNewRows(rows, rowsToBeAdded, fieldData);

            return rows;
        }

        private static void AddNewRows(Dictionary<string, object> rows, Dictionary<string, KeyValuePair<string, string>> rowsToBeAdded, Hashtable fieldData)
        {
            foreach (KeyValuePair<string, KeyValuePair<string, string>> row in rowsToBeAdded)
            {
                // A resulting key still present in the input is overwritten, otherwise it is
                // added. Keys removed by CleanUpRows are gone from both fieldData and rows, so Add
                // meets no existing entry.
                if (fieldData.ContainsKey(row.Key))
                {
                    UpdateRow(rows, row.Value);
                }
                else
                {
                    rows.Add(row.Value.Key, row.Value.Value);
                }
            }
        }

        /// <summary>
        /// Overwrites the value of a key already in rows and never adds one.
        /// </summary>
        private static void UpdateRow(Dictionary<string, object> rows, KeyValuePair<string, string> rowToUpdate)
        {
            List<string> rowsKeys = new List<string>(rows.Keys);
            foreach (string rowKey in rowsKeys)
            {
                if (rowKey == rowToUpdate.Key)
                {
                    rows[rowKey] = rowToUpdate.Value;
                }
            }
        }

        /// <summary>
        /// Removes rows containing keys, if the corresponging mapping is set to remove the original keys
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="fieldData"></param>
        /// <param name="keyMap"></param>
        private static void CleanUpRows(Dictionary<string, object> rows, Hashtable fieldData, Dictionary<string, FieldMapping> keyMap)
        {
            foreach (KeyValuePair<string, FieldMapping> d in keyMap)
            {
                if ((d.Value != null) && (d.Value.RemoveOriginalKeys))
                {
                    foreach (MappingFieldDefinition inputField in d.Value.RelatedKeys)
                    {
                        // keyMap holds one entry per source key, so a shared mapping is visited
                        // repeatedly; the fieldData check turns repeat removals into no-ops.
                        if (fieldData.ContainsKey(inputField.Key))
                        {
                            RemoveRowFromFieldDataList(rows, inputField.Key);
                            fieldData.Remove(inputField.Key);
                        }
                    }
                }
            }
        }

        private static void RemoveRowFromFieldDataList(Dictionary<string, object> rows, string key)
        {
            if (rows.ContainsKey(key))
            {
                rows.Remove(key);
            }
        }

        public static string GetLatestUpdatedCondition(EsdhParty party)
        {
            if (party == null)
            {
                return "";
            }

            // When both timestamps exist, the later one decides, and equal timestamps give
            // CPRAbonnementLatest because the comparison is strict. With no party, or neither
            // timestamp, the result is an empty string.
            if ((party.LastUpdatedFromCPR != null) && (party.LastUpdatedFromCPRAbonnement != null))
            {
                return party.LastUpdatedFromCPR.Value > party.LastUpdatedFromCPRAbonnement.Value ? FieldCondtionsEnum.CPRWebServiceLatest.ToString() : FieldCondtionsEnum.CPRAbonnementLatest.ToString();
            }

            if (party.LastUpdatedFromCPR != null)
            {
                return FieldCondtionsEnum.CPRWebServiceLatest.ToString();
            }

            if (party.LastUpdatedFromCPRAbonnement != null)
            {
                return FieldCondtionsEnum.CPRAbonnementLatest.ToString();
            }

            return "";
        }

        /// <summary>
        /// Finds key for the given selected field mapping
        /// 1. Look for keys based on the conditions given by the rules
        /// 2. If no rules given - Find the first value in the list if they are not null or empty
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fieldMapping"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public static string GetMappedKey(Hashtable data, FieldMapping fieldMapping, HashSet<string> conditions)
        {
            string value = null;
            // Rules are tried in order and the first non-empty key wins. A rule with a Condition
            // applies only when conditions contains it, and then searches by its PrecedenceType. A
            // rule with only a PrecedenceType always searches by type, and a rule with neither
            // takes any usable key. For example, with rules (Condition X, type T1) then (type T2),
            // conditions holding X, and keys A of type T2 and B of type T1 both filled, the first
            // rule returns B.
            foreach (RuleDefinition rule in fieldMapping.Rules)
            {
                if (!string.IsNullOrEmpty(rule.Condition))
                {
                    if (conditions != null && conditions.Contains(rule.Condition))
                    {
                        value = FindKeyWithType(data, fieldMapping.RelatedKeys, rule.PrecedenceType);
                    }
                }
                else if (!string.IsNullOrEmpty(rule.PrecedenceType))
                {
                    value = FindKeyWithType(data, fieldMapping.RelatedKeys, rule.PrecedenceType);
                }
                else
                {
                    value = FindKey(data, fieldMapping.RelatedKeys);
                }

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            // No rule produced a key, so fall back to the first usable related key of any type;
            // null means none is usable.
            value = FindKey(data, fieldMapping.RelatedKeys);

            return value;
        }

        private static string FindKey(Hashtable data, List<MappingFieldDefinition> relatedKeys)
        {
            string value = null;
            foreach (MappingFieldDefinition key in relatedKeys)
            {
                value = key.Default != null ? key.Default : "";
                // A key is usable when present, non-empty and different from its Default, where a
                // null Default counts as empty. For example, Default 0 with value 0 is skipped as
                // unset. Keys are tried in RelatedKeys order.
                if (data.ContainsKey(key.Key) && !string.IsNullOrEmpty((string)data[key.Key]) && !value.Equals(data[key.Key]))
                {
                    return key.Key;
                }
            }

            return null;
        }

        private static string FindKeyWithType(Hashtable data, List<MappingFieldDefinition> relatedKeys, string type)
        {
            string value = null;
            foreach (MappingFieldDefinition key in relatedKeys)
            {
                value = key.Default != null ? key.Default : "";
                // Same test as FindKey, restricted to related keys whose Type equals the requested
                // type.
                if (key.Type != null && key.Type == type && data.ContainsKey(key.Key) && !string.IsNullOrEmpty((string)data[key.Key]) && !value.Equals(data[key.Key]))
                {
                    return key.Key;
                }
            }

            return null;
        }

        public static string GetFormatForKey(Hashtable data, string dataKey, string dateFormatsKey, Dictionary<string, DateFormat> dateFormats)
        {
            // Formatting applies only when a format exists for dateFormatsKey with a non-empty
            // OutFormat. Otherwise the raw value is returned as a string.
            if (dateFormats.ContainsKey(dateFormatsKey) && !string.IsNullOrEmpty(dateFormats[dateFormatsKey].OutFormat))
            {
                return EvaluateDateFieldExpression(data[dataKey], dateFormats[dateFormatsKey].OutFormat, dateFormats[dateFormatsKey].InFormat);
            }

            return (string)data[dataKey];
        }

        private static string EvaluateDateFieldExpression(object value, string outputFormat, string inputFormat = null)
        {
            // DateTime values are formatted directly and strings are parsed first. An unparseable
            // string is returned unchanged, and output uses the current UI culture.
            var dateTime = value as DateTime?;
            if (dateTime == null)
                dateTime = GetDateFromString((string)value, inputFormat);
            return dateTime == null
                       ? (string)value
                       : ((DateTime)dateTime).ToString(outputFormat, CultureInfo.CurrentUICulture);
        }

        private static DateTime? GetDateFromString(string dateString, string inputFormat)
        {
            DateTime dateTime;
            // Tries the configured InFormat exactly with the invariant culture, then the standard
            // sortable pattern s, then a lenient parse in the current UI culture assuming local
            // time. Returns null when all three fail.
            if (inputFormat != null && DateTime.TryParseExact(dateString, inputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                return dateTime;

            if (DateTime.TryParseExact(dateString, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                return dateTime;

            return DateTime.TryParse(dateString, CultureInfo.CurrentUICulture, DateTimeStyles.AssumeLocal, out dateTime) ? dateTime : (DateTime?)null;
        }
    }
}
