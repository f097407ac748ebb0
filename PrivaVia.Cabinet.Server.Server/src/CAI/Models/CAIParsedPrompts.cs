/*
 * Shapes for Newtonsoft.Json deserialization of standard prompt definitions, grouped as a list of
 * prompts per context type. Each prompt's visibility is read and written as its enum name rather
 * than a number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	public class CAIParsedPrompt
	{
		public string ExternalId { get; set; }
		public string Title { get; set; }
		public string Group { get; set; }
		public string Prompt { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public AIVisibilityType Visibility { get; set; }
	}

	internal class CAIParsedPrompts
	{
		public AIContextType ContextType { get; set; }

		public List<CAIParsedPrompt> Prompts { get; set; }
	}
}
