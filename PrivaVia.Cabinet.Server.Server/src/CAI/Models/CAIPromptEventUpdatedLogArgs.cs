/*
 * Describes a prompt update as the old and new text on two lines. When the total exceeds 2000
 * characters, both texts are cut to the same length.
 */
using System;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	public class CAIPromptEventUpdatedLogArgs : CAIPromptEventLogBaseArgs
	{
		private string FromPrompt { get; }
		private string ToPrompt { get;}

		public CAIPromptEventUpdatedLogArgs(string fromPrompt, string toPrompt, string externalId, AIContextType contextType
		) : base(externalId, contextType, CAIPromptEventType.Updated)
		{
			FromPrompt = fromPrompt;
			ToPrompt = toPrompt;
			LoadDescription();
		}

		protected override string GetDescription()
		{
			var format = "From: {0}" + Environment.NewLine + "To: {1}";
			
			// Length of the fixed text alone, for example 12 when the newline is two characters.
			var formatLength  = string.Format(format, "", "").Length;
			var combinedLength = formatLength + FromPrompt.Length + ToPrompt.Length;
			if (combinedLength <= MaxDescriptionLength)
				return string.Format(format, FromPrompt, ToPrompt);
			
			// With 12 fixed characters each side is truncated to (2000 - 12) / 2 = 994, even when
			// only one of the two prompts is long.
			var halfMaxLength = (MaxDescriptionLength - formatLength) / 2;
			var fromPrompt = FromPrompt.Truncate(halfMaxLength, TruncateSuffix);
			var toPrompt = ToPrompt.Truncate(halfMaxLength, TruncateSuffix);
			return string.Format(format, fromPrompt, toPrompt);
		}
	}
}
