/*
 * Decides whether one merge data item is kept, checking in a fixed order: whitelisted types admit
 * it at once, blacklisted types reject it, then its MergeCode is tested against exact keys and key
 * suffixes, and finally its value string against exact values and value prefixes. The constructor
 * calls the two virtual hooks so that subclasses can fill the type lists before ShouldInclude is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.MergeFields;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
	public abstract class MergeDataFilterBase
	{

		public List<MergeFieldType> WhitelistedTypes { get; } = new List<MergeFieldType>();

		public List<MergeFieldType> BlacklistedTypes { get; } = new List<MergeFieldType>();

        public readonly string[] BlacklistedKeys =
		[
			MergeFieldConstants.Case + "caseguid",
			MergeFieldConstants.Dossier + "locationsforunits",
			MergeFieldConstants.Dossier + "unreadstatusforunits",
			MergeFieldConstants.Dossier + "mail_attachments"
		];

        public readonly string[] BlacklistedKeySuffixes =
        [
	        "regex",
	        "regexpattern"
        ];

        public readonly string[] BlacklistedValues =
        [
	        "PrivaVia.Product.F2.Common.SimpleNode[]"
        ];

        public readonly string[] BlacklistedValuePrefixes =
		[
			"PrivaVia.Cabinet.Server.",
			"System.Collections.Generic.",
			"CMailMessageId[]",
			"SimpleNode[]"
		];

		public MergeDataFilterBase()
		{
			// Overrides run here, before any derived constructor body, so they must not rely on
			// fields that a derived constructor sets.
			CreateWhitelistedTypes();
			CreateBlacklistedTypes();
		}

		protected virtual void CreateWhitelistedTypes()
		{
		}

		protected virtual void CreateBlacklistedTypes()
		{
		}

		public bool ShouldInclude(MergeDataItemBase item)
		{
			// The whitelist beats every later check: a whitelisted item is kept even if its
			// MergeCode ends with "regex".
			if (WhitelistedTypes.Contains(item.Type))
				return true;
			
			if (BlacklistedTypes.Contains(item.Type))
				return false;

			if (IsKeyBlacklisted(item.MergeCode))
				return false;

			return !IsValueBlacklisted(item.Value.ValueString);
		}

		private bool IsKeyBlacklisted(string key)
		{
			if (BlacklistedKeys.Contains(key))
				return true;

			foreach (var suffix in BlacklistedKeySuffixes)
			{
				// EndsWith here is case-sensitive, so a key ending in "Regex" does not match the
				// "regex" suffix.
				if (key.EndsWith(suffix))
					return true;
			}

			return false;
		}

		private bool IsValueBlacklisted(string value)
		{
			// A null value string is never blacklisted, so such an item is kept once its type and
			// key have passed.
			if (value == null)
				return false;

			if (BlacklistedValues.Contains(value))
				return true;

			foreach (var valuePrefix in BlacklistedValuePrefixes)
			{
				if (value.StartsWith(valuePrefix))
					return true;
			}

			return false;
		}

	}

}
