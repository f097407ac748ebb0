/*
 * Helpers for evaluating rule conditions. They cover null-safe string and emptiness tests,
 * document-title lookup by property key, and resource loading through a repository taken from the
 * dependency container. Guarded list indexing and member access return null or a default instead
 * of failing on missing data.
 */
using PrivaVia.F2.SelfService.Common.Resources;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PrivaVia.F2.SelfService.Common
{
    /// <summary>
    /// Helper functions to be used for rules condition evaluation/computation
    /// </summary>
    public static class CSharpExpressionsUtility
    {
        public static string ToString(object x)
        {
            return x?.ToString();
        }

        public static bool IsEmptySet(object setProperty)
        {
            // A set counts as empty when none of its public bool properties is true; properties of
            // other types are ignored, and an object with no bool properties counts as empty.
            return !setProperty.GetType().GetProperties().Where(p=>p.PropertyType == typeof(bool)).Any(i => (bool)i.GetValue(setProperty));
        }

        public static bool IsNullOrEmptyField(object property)
        {
            // Anything whose string form is empty counts as empty, not only null and empty
            // strings.
            return property == null || string.IsNullOrEmpty(property.ToString());
        }

        public static bool IsEmptyDocument(DocumentMeta documentMeta)
        {
            // A null meta counts as empty.
            return documentMeta?.HasDocuments != true;
        }

        public static DocumentMeta GetDocumentMeta(ILookup<string, string> documents, string propertyName, string recordGuid = null)
        {
            var res = new DocumentMeta();
            // Top-level fields are keyed as Model_ plus the name, e.g. Photo1 gives Model_Photo1;
            // inside a record the name is joined directly to the guid, e.g. Photo1 with guid g1
            // gives Photo1g1.
            var documentPropertyKey = recordGuid == null ? "Model_" + propertyName : propertyName + recordGuid;
            // With no lookup or no entry, the result keeps HasDocuments false and DocumentTitles
            // null.
            if (documents != null && documents.Contains(documentPropertyKey))
            {
                res.HasDocuments = true;
                res.DocumentTitles = documents[documentPropertyKey].ToArray();
            }

            return res;
        }

        public static void InitializeResource(string name, string processName, string typeName, string[] properties, string[] propertyTypes, object[] propertyDefaults, string location, string[] format)
        {
            // The repository is resolved afresh on each call rather than held.
            var repo = DependencyContainer.Resolve<IResourceRepository>();

            repo.InitializeFile(name, processName, typeName, properties, propertyTypes, propertyDefaults, location, format);
        }
        public static List<T> LoadResource<T>(string name, string processName) where T : new()
        {
            var repo = DependencyContainer.Resolve<IResourceRepository>();

            var resource = repo.LoadAndSliceFile<T>(name, processName);

            return resource;
        }

        public static KeyValuePair<string, string> LoadResource(string name, string processName)
        {
            var repo = DependencyContainer.Resolve<IResourceRepository>();

            var resource = repo.LoadAndSliceFile(name, processName);

            // The sliced data is returned as JSON text paired with the resource name.
            var serialized = JsonConvert.SerializeObject(resource);

            return new KeyValuePair<string, string>(name, serialized);
        }

        public static T GetElementOrNull<T>(IList<T> list, long? index, string indexExpr)
            where T : class
        {
            if (index == null) return null;

            // An index past int.MaxValue can't address an IList, so it throws with the source
            // expression in the message; a negative index or one at or past Count returns null,
            // e.g. index 3 on a three-item list.
            if (index > int.MaxValue)
            {
                throw new OverflowException($"Index {index.Value} out of range in {indexExpr}");
            }
            if (index < 0 || index >= list.Count)
            {
                return null;
            }
            return list[(int) index.Value];
        }

        public static U GetMemberIfNotNull<T, U>(T value, Func<T, U> extractMember, ExpressionType type)
        {
            if (value == null)
            {
                // For a null value the extractor is not called; the default for the given
                // expression type is returned, cast to U.
                return (U)DefaultValues.GetValue(type);
            }
            return extractMember(value);
        }
    }
}
