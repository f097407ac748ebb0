/*
 * Holds an immutable summary of one minimap as placed on a page. The constructor sets every value
 * once, and NameProperty is derived from Name through MinimapUtil.BlanketIdProperty on each read.
 */
using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common;

namespace F2ExtensionGenerator.Base.Specification
{
	public class MinimapInformation
	{
		public string Name { get; }

		public string NameProperty { get => PrivaVia.F2.SelfService.Common.MinimapUtil.BlanketIdProperty(Name); }

		public string MinimapId { get; }

		public int PageNo { get; }

		public string ImageUrl { get; }
		public string ImageFieldName { get; }

		public string ImageTitle { get; }

		/// <summary>
		/// Holds the list reference passed to the constructor, which is null if the caller passes
		/// null.
		/// </summary>
		public IReadOnlyList<string> SelfServicePropertiesSetByMap { get; }

		public MinimapInformation(string name, string minimapId, int pageNo, string imageUrl, string imageFieldName, string imageTitle, IReadOnlyList<string> selfServicePropertiesSetByMap)
		{
			Name = name;
			MinimapId = minimapId;
			PageNo = pageNo;
			ImageUrl = imageUrl;
			ImageFieldName = imageFieldName;
			ImageTitle = imageTitle;
			SelfServicePropertiesSetByMap = selfServicePropertiesSetByMap;
		}
	}
}
