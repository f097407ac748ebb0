/*
 * Turns a list of dotted display field names into grouped references (party types, node party
 * roles, party, case and guide properties), and records every problem as a CheckError instead of
 * throwing. Both public entry points run ParseDisplayFields. CreateDisplayFieldReferences keeps
 * only the parsed result, and Validate keeps only the errors. Valid party and case property names
 * come from reflection over EsdhParty and F2Case, and are cached in static sets on first use. Case
 * properties and node party roles are also checked through the validator resolved from the object
 * container.
 */
using PrivaVia.Utility;
using PrivaVia.Logging;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Castle;
using System;
using System.Linq;
using PrivaVia.StringUtility;
using System.Reflection;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuide;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields
{
    /// <summary>
    /// A display field name paired with an optional format string. Two instances are equal only
    /// when both Name and Format match.
    /// </summary>
    public class DisplayFieldProperty
    {
        public string Name { get; set; }

        public string Format { get; set; }

        public DisplayFieldProperty(string name, string format = null)
        {
            Name = name;
            Format = format;
        }

        public DisplayFieldProperty()
        {
        }
        /// <summary>
        /// The exact runtime type must match, so an instance of a derived type never equals a base
        /// instance. Name and Format are compared as ordinal strings.
        /// </summary>
        public override bool Equals(object obj) =>
            obj != null && obj.GetType() == this.GetType() && ((DisplayFieldProperty)obj).Name == Name && ((DisplayFieldProperty)obj).Format == Format;

        /// <summary>
        /// Null Name or Format hashes like an empty string, so equal instances always produce the
        /// same hash.
        /// </summary>
        public override int GetHashCode() =>
                (Name ?? "").GetHashCode() ^ (Format ?? "").GetHashCode();
    }

    public class DisplayFieldReferences
    {
        /// <summary>
        /// Null until the CorePartyFields or CoreCaseFields getter first builds it from reflection.
        /// </summary>
        private static HashSet<string> _corePartyFields;
        private static HashSet<string> _coreCaseFields;

        /// <summary>
        /// Resolved from the container on every access rather than held in a field.
        /// </summary>
        private static ITaskGuideDBValidator TaskGuideDBValidator => ObjectContainer.PrivaViaInstance.Resolve<ITaskGuideDBValidator>();

        /// <summary>
        /// The types of the parties whose named properties should be displayed in the list
        /// </summary>
        public List<PartyType> PartyTypes { get; set; }
        /// <summary>
        /// The names of the node parties (roles) whose named properties should be displayed in the list
        /// </summary>
        public List<string> NodePartyTypes { get; set; }
        /// <summary>
        /// The names of shared party properties to be displayed in the list
        /// </summary>
        public List<string> PartyProperties { get; set; }
        /// <summary>
        /// The names of guide properties to be displayed in the list
        /// </summary>
        public List<string> GuideProperties { get; set; }
        /// <summary>
        /// The names of case properties to be displayed in the list
        /// </summary>
        public List<DisplayFieldProperty> CaseProperties { get; set; }
        /// <summary>
        /// The names of all of the display fields
        /// </summary>
        public List<string> Names { get; set; }
        /// <summary>
        /// If true then include named fields of all parties except those with roles that are not included in NodePartyTypes
        /// </summary>
        public bool IncludeAllParties { get; set; }

        /// <summary>
        /// Every list starts empty, so the parser can add to it without null checks.
        /// </summary>
        public DisplayFieldReferences()
        {
            PartyTypes = new List<PartyType>();
            NodePartyTypes = new List<string>();
            PartyProperties = new List<string>();
            GuideProperties = new List<string>();
            CaseProperties = new List<DisplayFieldProperty>();
            Names = new List<string>();
        }

        /// <summary>
        /// Errors are gathered into a local list and then dropped, so a result is returned even for
        /// names that fail validation.
        /// </summary>
        public static DisplayFieldReferences CreateDisplayFieldReferences(
            IEnumerable<DisplayFieldProperty> displayFields,
            ITaskGuideEnvironment env)
        {
            var errors = new List<CheckError>();
            return ParseDisplayFields(displayFields, env, errors);
        }

        /// <summary>
        /// The parsed references are discarded, and the only effect is appending to the caller's
        /// error list.
        /// </summary>
        public static void Validate(
            IEnumerable<DisplayFieldProperty> displayFields,
            ITaskGuideEnvironment env,
            List<CheckError> errors)
        {
            ParseDisplayFields(displayFields, env, errors);
        }
        /// <summary>
        /// Each non-null field's full name goes into Names whether or not it parses. The name is
        /// split on '.', and the first segment chooses the branch. Each problem appends a
        /// CheckError and parsing continues with the next field.
        /// </summary>
        private static DisplayFieldReferences ParseDisplayFields(
            IEnumerable<DisplayFieldProperty> displayFields,
            ITaskGuideEnvironment env,
            List<CheckError> errors)
        {
            DisplayFieldReferences references = new DisplayFieldReferences();
            foreach (DisplayFieldProperty field in displayFields)
            {
                if (field != null)
                {
                    references.Names.Add(field.Name);
                    string[] nameParts = field.Name.Split('.');
                    // Example: "Parties.Types.X.extra.Y" splits into 5 parts, so role "X" is
                    // recorded and ParsePartyReference("extra", "Y") adds "Y" to PartyProperties.
                    if (nameParts[0] == "Parties")
                    {
                        if (nameParts.Length == 1)
                        {
                            errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing property after '{nameParts[0]}'"));
                        }
                        else if (nameParts[1] == "Types")
                        {
                            // An unrecognized role still gets added to NodePartyTypes after its
                            // error is recorded.
                            if (nameParts.Length >= 4)
                            {
                                string roleName = nameParts[2];
                                if (!IsValidNodePartyType(roleName))
                                    errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown node party type '{roleName}'"));
                                if (!references.NodePartyTypes.Contains(roleName))
                                    references.NodePartyTypes.Add(roleName);
                                // With exactly four segments there is no second party part, so
                                // null is passed.
                                ParsePartyReference(nameParts[3], nameParts.Length >= 5 ? nameParts[4] : null, field.Name, references, errors);
                                if (nameParts.Length > 5)
                                    errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown text '{nameParts[5]}'"));
                            }
                            else if (nameParts.Length == 2)
                            {
                                errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing node party type after '{nameParts[0]}.{nameParts[1]}'"));
                            }
                            else if (nameParts.Length == 3)
                            {
                                errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing property after '{nameParts[0]}.{nameParts[1]}.{nameParts[2]}'"));
                            }
                        }
                        else if (TryParsePartyType(nameParts[1], out PartyType? type, references))
                        {
                            if (nameParts.Length >= 3)
                            {
                                if (type.HasValue && !references.PartyTypes.Contains(type.Value))
                                    references.PartyTypes.Add(type.Value);
                                // Three segments, such as "Parties.T.name", pass null as the
                                // second part. A fourth segment is passed on, where only "extra"
                                // accepts it.
                                ParsePartyReference(nameParts[2], nameParts.Length >= 4 ? nameParts[3] : null, field.Name, references, errors);
                                if (nameParts.Length > 4)
                                    errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown text '{nameParts[4]}'"));
                            }
                            else
                            {
                                errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing property after '{nameParts[0]}.{nameParts[1]}'"));
                            }
                        }
                        else
                        {
                            errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown party type/role '{nameParts[1]}'"));
                        }
                    }
                    else if (nameParts[0] == "Case")
                    {
                        if (nameParts.Length >= 2)
                        {
                            // An unrecognized case property is still added after its error is
                            // recorded.
                            if (!IsValidCaseProperty(nameParts[1]))
                                errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown case property '{nameParts[1]}'"));
                            // A repeat of the same property with the same Format adds a second
                            // identical entry, so CaseProperties can hold duplicates, unlike
                            // PartyProperties. A differing Format is reported as an error.
                            if (references.CaseProperties.Exists(p => p.Name == nameParts[1] && p.Format != field.Format))
                                errors.Add(new CheckError($"Cannot use different 'Format' for same field data, in display field name '{field.Name}'."));
                            references.CaseProperties.Add(new DisplayFieldProperty(nameParts[1], field.Format));
                            if (nameParts.Length > 2)
                                errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown text '{nameParts[2]}'"));
                        }
                        else
                        {
                            errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing property after '{nameParts[0]}'"));
                        }
                    }
                    else if (nameParts[0] == "Guide")
                    {
                        if (nameParts.Length >= 2)
                        {
                            // Unlike case properties, a guide property is added only when it is
                            // valid. Segments after the property are not checked in this branch.
                            if (IsValidGuideProperty(nameParts[1]))
                                references.GuideProperties.Add(nameParts[1]);
                            else
                                errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'. Unknown guide property '{nameParts[1]}'"));
                        }
                        else
                        {
                            errors.Add(new CheckError($"Incomplete display field name '{field.Name}'. Missing property after '{nameParts[0]}'"));
                        }
                    }
                    else if (env != null && env.AllIdentifierDeclarations.PropertyMap.TryGetValue(field.Name, out Property propDef))
                    {
                        if (propDef.Type is ListType)
                            errors.Add(new CheckError($"The property '{propDef.Name}' is of list type. This is not supported display fields."));
                    }
                    else if (env != null && env.AllIdentifierDeclarations.VariableMap.TryGetValue(field.Name, out var varDef))
                    {
                        if (varDef.Type is ListType)
                            errors.Add(new CheckError($"The variable '{varDef.Name}' is of list type. This is not supported display fields."));
                    }
                    else
                    {
                        // The "Unknown prefix" hint is added only when the name contained a dot.
                        errors.Add(new CheckError($"Could not recognize display field name '{field.Name}'." + (nameParts.Length > 1 ? $" Unknown prefix '{nameParts[0]}'." : "")));
                    }
                }
            }

            return references;
        }

        /// <summary>
        /// Handles the part after a party type or role. "extra" must be followed by a name, which
        /// is recorded without checking it. Any other single name is checked against the core party
        /// fields and recorded even when it is invalid. An extra part after a plain name is an
        /// error. Recorded names are not repeated in PartyProperties.
        /// </summary>
        private static void ParsePartyReference(string part1, string part2, string field, DisplayFieldReferences references, List<CheckError> errors)
        {
            if (part1 == "extra")
            {
                if (part2 != null)
                {
                    if (!references.PartyProperties.Contains(part2))
                        references.PartyProperties.Add(part2);
                }
                else
                {
                    errors.Add(new CheckError($"Incomplete display field name '{field}'. Missing property after '{part1}'"));
                }
            }
            else if (part1 != null)
            {
                if (part2 == null)
                {
                    if (!IsValidPartyProperty(part1))
                        errors.Add(new CheckError($"Could not recognize display field name '{field}'. Unknown party property '{part1}'"));
                    if (!references.PartyProperties.Contains(part1))
                        references.PartyProperties.Add(part1);
                }
                else
                {
                    errors.Add(new CheckError($"Could not recognize display field name '{field}'. Unknown text '{part2}'"));
                }
            }
            else
            {
                errors.Add(new CheckError($"Could not recognize display field name '{field}'."));
            }
        }

        /// <summary>
        /// Besides parsing, this sets IncludeAllParties on the shared references for "All". On a
        /// false return the caller ignores type.
        /// </summary>
        private static bool TryParsePartyType(string name, out PartyType? type, DisplayFieldReferences references)
        {
            if (name == "All")
            {
                references.IncludeAllParties = true;
                type = null;
                return true;
            }
            else
            {
                // A null result means the name is not a recognized party type.
                PartyType? pt = PartyInfoService.StringToPartyType(name);
                if (pt.HasValue)
                {
                    type = pt.Value;
                    return true;
                }
                else
                {
                    type = default(PartyType);
                    return false;
                }
            }
        }

        /// <summary>
        /// Built once, holding the lowercased names of EsdhParty's properties, each in two forms.
        /// For a property "Title" with suffix S, it holds "title" and "title" followed by S.
        /// </summary>
        private static HashSet<string> CorePartyFields
        {
            get
            {
                if (_corePartyFields == null)
                    _corePartyFields = GetPropertiesOfObject(typeof(EsdhParty), false, true, "", new List<string>() { "" , PrivaVia.Product.F2.Common.MergeFields.MergeFieldConstants.NodePartySuffix });
                return _corePartyFields;
            }
        }

        /// <summary>
        /// Lowercased F2Case property names, with only the empty suffix, so there is one entry per
        /// property.
        /// </summary>
        private static HashSet<string> CoreCaseFields
        {
            get
            {
                if (_coreCaseFields == null)
                    _coreCaseFields = GetPropertiesOfObject(typeof(F2Case), false, true, "", new List<string>() { "" });
                return _coreCaseFields;
            }
        }

        private static bool IsValidPartyProperty(string property)
        {
            // Membership is case-sensitive, so only lowercase names match the reflected set. Any
            // name starting with "fielddata_" is accepted without further checks.
            return CorePartyFields.Contains(property) || property.StartsWith("fielddata_");
        }

        private static bool IsValidCaseProperty(string property)
        {
            // Passes the reflected case field set along, so the validator can accept core fields
            // as well as whatever else it checks.
            return TaskGuideDBValidator.DisplayFieldReferenceIsValidCaseProperty(property, CoreCaseFields);
        }

        private static bool IsValidNodePartyType(string nodePartyType)
        {
            return TaskGuideDBValidator.DisplayFieldReferenceIsValidNodePartyType(nodePartyType);
        }

        private static bool IsValidGuideProperty(string property)
        {
            // Exact, case-sensitive match against three fixed lowercase names.
            return property == "versionnumber" || property == "lastmodified" || property == "dataversion";
        }

        /// <summary>
        /// Builds each key as keyPrefix plus the property name, optionally with the first character
        /// lowered, optionally fully lowercased, and then adds one entry per suffix. The HashSet
        /// drops repeats, such as two properties differing only in case when lowercaseKeys is true.
        /// An empty suffix list gives an empty set.
        /// </summary>
        private static HashSet<string> GetPropertiesOfObject(Type t, bool lowerFirstCharacter, bool lowercaseKeys, string keyPrefix, IEnumerable<string> keySuffixes)
        {
            HashSet<string> result = new HashSet<string>();

            foreach (PropertyInfo p in t.GetProperties())
            {
                string key = keyPrefix + (lowerFirstCharacter ? p.Name.ToLowerFirst() : p.Name);
                if (lowercaseKeys)
                    key = key.ToLower();
                foreach (string keySuffix in keySuffixes)
                    result.Add(key + keySuffix);
            }

            return result;
        }
    }
}
