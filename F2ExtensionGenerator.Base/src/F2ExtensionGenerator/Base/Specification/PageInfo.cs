/*
 * Records a page that a property appears on. IsNestedGlobalProperty is true only for a global
 * property that has a parent property name.
 */
namespace F2ExtensionGenerator.Base.Specification
{
	public class PageInfo
	{
		public PageInfo(int pageNumber)
		{
			PageNumber = pageNumber;
		}

		public int PageNumber { get; set; }

		public string ParentPropertyName { get; set; }

		public bool IsGlobalProperty { get; set; }

		public bool IsNestedGlobalProperty
		{
			get
			{
				return IsGlobalProperty && ParentPropertyName != null;
			}
		}
	}
}
