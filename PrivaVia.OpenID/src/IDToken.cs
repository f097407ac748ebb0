/*
 * Reads OpenID Connect ID-token claims from a dictionary-backed JWT payload and builds identity
 * and display strings from them. Both builders use GetMergeData, which flattens the top-level
 * claims and the nested attributes map into one table for template merging, with null values
 * merged as empty strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.JWT;

namespace PrivaVia.OpenID
{
    public class IDToken : BasicJwtDictPayload
    {
        public string name { get => Get<string>("name"); set => this["name"] = value; }
        public string preferred_username { get => Get<string>("preferred_username"); set => this["preferred_username"] = value; }
        public Dictionary<string, object> attributes
        {
            get
            {
                // Yields null both when the claim is missing and when it is not a string-keyed
                // dictionary.
                return (ContainsKey("attributes") ? this["attributes"] as Dictionary<string, object> : null);
            }
            set
            {
                this["attributes"] = value;
            }
        }

        public List<KeyValuePair<string, object>> privileges
        {
            get
            {
                var privs = (ContainsKey("privileges") ? this["privileges"] as List<object> : null);

                if (privs != null && privs.Count > 0)
                {
                    // Only the first element decides the form: dictionaries become Key/Value
                    // pairs, e.g. {Key: 'role', Value: 'admin'} gives ('role', 'admin'), while
                    // plain values such as 'read' give ('read', null).
                    if (privs[0] is Dictionary<string, object>)
                    {
                        var privList = privs.Select(p => p as Dictionary<string, object>).ToList();
                        return privList.Select(p => new KeyValuePair<string, object>(p["Key"].ToString(), p["Value"])).ToList();
                    }
                    var names = privs?.Select(p => p?.ToString()).ToList();
                    if (names != null)
                    {
                        return names.Select(pname => new KeyValuePair<string, object>(pname, null)).ToList();
                    }
                }

                // A missing, empty or non-list claim gives null, not an empty list.
                return null;
            }
        }
        public string nonce { get => Get<string>("nonce"); }
        public string locale { get => Get<string>("locale"); set => this["locale"] = value; }

        public string GetIdentity(string identityTemplate)
        {
            if (string.IsNullOrEmpty(identityTemplate))
                return sub;
            return StringUtility.TextMerge.Merge(identityTemplate, GetMergeData(), new StringUtility.TextMergeSettings { NullValuesAsEmptyString = true });
        }

        public string GetPreferredDisplayName(string displayNameTemplate)
        {
            if (!string.IsNullOrEmpty(displayNameTemplate))
            {
                return StringUtility.TextMerge.Merge(displayNameTemplate, GetMergeData(), new StringUtility.TextMergeSettings { NullValuesAsEmptyString = true });
            }
            if (!string.IsNullOrEmpty(preferred_username))
                return preferred_username;
            // Falls back from preferred_username to name to sub; an empty name is still returned
            // because only null falls through.
            return name ?? sub;
        }

        protected Hashtable GetMergeData()
        {
            var data = new Hashtable();

            foreach (var item in this)
            {
                // Colons become underscores in keys, so a claim 'urn:x' merges as 'urn_x'.
                data[item.Key.Replace(':', '_')] = item.Value;
            }
            if (attributes != null)
            {
                // Attributes are copied after the top-level claims, so an attribute overwrites a
                // claim whose key matches.
                foreach (var item in attributes)
                {
                    data[item.Key.Replace(':', '_')] = item.Value;
                }
            }
            return data;
        }
    }
}
