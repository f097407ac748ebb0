/*
 * Finds merge keys written between '$' signs in a setting value and replaces each with the
 * resolved value of the setting it names, recursively. FindMergeKeys maps each key's start index
 * to its name, in descending index order. ResolveMergeKeys fetches each distinct key's value
 * through the caller's callback and resolves that value in turn. ReplaceMergeKeys then splices the
 * results in from the end of the string backward. The usedReferenceEdges set is shared through the
 * recursion and holds the (setting, key) edges on the current path, so a reference cycle throws a
 * ValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PrivaVia.DBAppSettings.DTOs;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.DBAppSettings.Utility
{
	public class DBAppSettingsUtility
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public const char MergeDelimiter = '$';
		public const string EscapedMergeDelimiter = "$$";

		public static string LockEditorKey
		{
			get { return "DBAppSettingWindow"; }
		}

		/// <summary>
		/// Reserved string for DBAppSetting custom types.
		/// </summary>
		public static string CustomTypeString { get => "*Custom type"; }

		public static SortedDictionary<int, string> FindMergeKeys(string? value, bool findAll)
		{
			// The reversed comparison makes iteration run from the last key to the first, so
			// replacing a later key never shifts the start index of an earlier one.
			var mergeKeys = new SortedDictionary<int, string>(Comparer<int>.Create((x, y) => y.CompareTo(x))); // Start index to an end index with arguments switched, descending

			if (value == null)
			{
				return mergeKeys;
			}

			var currentMergeKey = new StringBuilder();
			var foundMergeKey = false;
			int? mergeKeyStartIndex = null;

			for (var i = 0; i < value.Length; i++)
			{
				if (value[i] == MergeDelimiter)
				{
					var nextIndex = i + 1;
					// A doubled '$' is an escape and never opens or closes a key.
					if (nextIndex < (value.Length) && value[nextIndex] == MergeDelimiter)
					{
						if (foundMergeKey)
						{
							// Escaped '$' in merge key;
							// allow '$' in merge key value by double '$'
							currentMergeKey.Append(MergeDelimiter);
						}

						// Always skip escaped '$'
						i = nextIndex;
					}
					else
					{
						if (foundMergeKey && mergeKeyStartIndex != null)
						{
							mergeKeys.Add(mergeKeyStartIndex.Value, currentMergeKey.ToString());
							currentMergeKey.Clear();
						}

						// With findAll false this toggles, so in "x$a$y" the '$' at 1 opens, "a"
						// is collected, and the '$' at 3 stores {1: "a"} and closes. With findAll
						// true every single '$' opens a new key, so "$a$b$" yields "a" at 0 and
						// "b" at 2. A key left open at the end of the string is not stored.
						foundMergeKey = findAll || foundMergeKey == false;
						mergeKeyStartIndex = i;
					}
				}
				else if (foundMergeKey)
				{
					currentMergeKey.Append(value[i]);
				}
			}
			return mergeKeys;
		}

		// ReSharper disable once UnusedMethodReturnValue.Global
		public static string ResolveMergeKeys(string settingName, string targetKey, string? settingValue, bool stripMergeKeyEcapeChar, HashSet<Tuple<string, string>> usedReferenceEdges, Func<string, string, string?> getValueOrDefaultValue, SortedDictionary<int, string>? preComputedMergeKeys = null, Tuple<string, string>? previousEdge = null, Dictionary<string, string>? mergeKeysResolved = null)
		{
			var result = new StringBuilder(settingValue);
			var mergeKeys = preComputedMergeKeys ?? FindMergeKeys(settingValue, false);
			mergeKeysResolved ??= new Dictionary<string, string>(mergeKeys.Count);
			Resolve(settingName, targetKey, stripMergeKeyEcapeChar, usedReferenceEdges, getValueOrDefaultValue, previousEdge, mergeKeysResolved, mergeKeys);
			ReplaceMergeKeys(mergeKeysResolved, result, mergeKeys);
			// Unescaping runs after the replacements, so "$$" never starts or ends a key during
			// substitution.
			if (stripMergeKeyEcapeChar)
			{
				result.Replace(EscapedMergeDelimiter, MergeDelimiter.ToString());
			}
			return result.ToString();
		}

		private static void Resolve(string settingName, string targetKey, bool stripMergeKeyEcapeChar, HashSet<Tuple<string, string>> usedReferenceEdges, Func<string, string, string?> getValueOrDefaultValue, Tuple<string, string>? previousEdge, Dictionary<string, string> mergeKeysResolved, SortedDictionary<int, string> mergeKeys)
		{
			foreach (var mergeKey in mergeKeys.Values.Distinct())
			{
				var nextEdge = new Tuple<string, string>(settingName, mergeKey);
				// The edge is removed again after its recursion, so a setting reached by two
				// separate paths is allowed and only a cycle on the current path fails. For
				// example, if A holds "$B$" and B holds "$A$", the edge (A, B) is met a second
				// time and this throws.
				if (!usedReferenceEdges.Add(nextEdge))
				{
					// At depth the message names the setting that referenced this one; at top
					// level it names the key itself.
					throw new ValidationException(_("A loop has been found in the merge key references. The merge key '{0}' is in the loop.", new object[] { previousEdge?.Item1 ?? mergeKey }));
				}

				var mergeKeyValue = getValueOrDefaultValue(mergeKey, targetKey);
				var mergeKeyValueResolved = ResolveMergeKeys(mergeKey, targetKey, mergeKeyValue, stripMergeKeyEcapeChar, usedReferenceEdges, getValueOrDefaultValue, null, nextEdge);
				usedReferenceEdges.Remove(nextEdge);
				mergeKeysResolved.Add(mergeKey, mergeKeyValueResolved);
			}
		}

		public static StringBuilder ReplaceMergeKeys(Dictionary<string, string> mergeKeysResolved, StringBuilder sb, SortedDictionary<int, string> mergeKeys)
		{
			foreach (var mergeKey in mergeKeys)
			{
				var index = mergeKey.Key;
				var keyName = mergeKey.Value;
				var mergeWith = mergeKeysResolved[keyName];

				var key = MergeDelimiter + keyName + MergeDelimiter;
				// The replacement is limited to this key's own span, so the same text elsewhere is
				// left untouched. The indexer above throws if the key has no resolved value.
				sb.Replace(key, mergeWith, index, key.Length);
			}
			return sb;
		}
	}
}
