/*
 * Base for prompt event log arguments that holds external id, context type and action. Subclasses
 * compute the description, which the base stores once through LoadDescription.
 */
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	public abstract class CAIPromptEventLogBaseArgs
	{
		protected const int MaxDescriptionLength = 2000;
		protected const string TruncateSuffix = "...";
		protected abstract string GetDescription();

		public string Description { get; private set; }
		public string ExternalId { get; }
		public AIContextType ContextType { get; }
		public CAIPromptEventType Action { get; }

		protected CAIPromptEventLogBaseArgs(string externalId, AIContextType contextType, CAIPromptEventType action)
		{
			ExternalId = externalId;
			ContextType = contextType;
			Action = action;
		}

		/// <summary>
		/// Not called from the base constructor; subclasses call it after setting their own fields,
		/// which GetDescription reads.
		/// </summary>
		protected void LoadDescription() => Description = GetDescription();
	}
}
