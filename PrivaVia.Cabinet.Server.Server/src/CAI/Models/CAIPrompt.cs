/*
 * Maps rows of the CAIPrompt relation, covering both user-created prompts and standard prompts
 * built from parsed definitions. The internal constructors set the id to -1. User prompts start as
 * visible and non-standard, while standard prompts get "-" as text and keep their parsed
 * visibility.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	[Relation("CAIPrompt")]
	public class CAIPrompt
	{
		[Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }
		public string ExternalId { get; set; }
		public string Prompt { get; set; }
		public string Title { get; set; }
		public string Grouping { get; set; }
		public AIContextType ContextType { get; set; }
		public bool IsStandard { get; set; }
		public AIVisibilityType Visibility { get; set; }

		[System.Obsolete("For serialization purposes only")]
		public CAIPrompt()
		{ }

		internal CAIPrompt(CAICreatePromptArgs args) : 
			this(-1, args.ExternalId, args.Prompt, args.Title, args.Group, args.ContextType, false, AIVisibilityType.Visible)
		{}
		
		internal CAIPrompt(CAIParsedPrompt prompt, AIContextType contextType) :
			this(-1, prompt.ExternalId, "-", prompt.Title, prompt.Group, contextType, true, prompt.Visibility)
		{}

		internal CAIPrompt(long id, string externalId, string prompt, string title, string group, AIContextType contextType, bool isStandard, AIVisibilityType visibility)
		{
			Id = id;
			ExternalId = externalId;
			Prompt = prompt;
			Title = title;
			Grouping = group;
			ContextType = contextType;
			IsStandard = isStandard;
			Visibility = visibility;
		}

		public AIPromptDTO ToDTO() => new AIPromptDTO(Id, ExternalId, Prompt, Title, Grouping, ContextType, IsStandard, Visibility);
		internal void UpdateVisibility(AIPromptVisibilityArgs args) => Visibility = args.Visibility;
		/// <summary>
		/// Replaces the editable content fields but leaves Id, IsStandard and Visibility as they
		/// are; visibility changes only through UpdateVisibility.
		/// </summary>
		internal void Update(CAIUpdatePromptArgs args)
		{
			ExternalId = args.ExternalId;
			Prompt =args.Prompt;
			Title = args.Title;
			Grouping = args.Group;
			ContextType = args.ContextType;
		}

		/// <summary>
		/// Refreshes only title and grouping from a parsed definition, keeping id, text and
		/// visibility. It returns the same instance so calls can be chained.
		/// </summary>
		internal CAIPrompt Update(CAIParsedPrompt prompt)
		{
			Title = prompt.Title;
			Grouping = prompt.Group;
			return this;
		}

	}
}
