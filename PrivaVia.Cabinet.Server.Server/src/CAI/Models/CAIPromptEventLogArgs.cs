/*
 * Log arguments carrying a single free-text description, cut to 2000 characters with a "..."
 * suffix.
 */
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	public class CAIPromptEventLogArgs : CAIPromptEventLogBaseArgs
	{
		private string FullLengthDescription { get; }

		public CAIPromptEventLogArgs(string fullLengthDescription, string externalId, AIContextType contextType, CAIPromptEventType action) : 
			base(externalId, contextType, action)
		{
			FullLengthDescription = fullLengthDescription;
			// Must run after FullLengthDescription is assigned, because GetDescription reads it.
			LoadDescription();
		}

		protected override string GetDescription() => FullLengthDescription.Truncate(MaxDescriptionLength, TruncateSuffix);
	}
}
