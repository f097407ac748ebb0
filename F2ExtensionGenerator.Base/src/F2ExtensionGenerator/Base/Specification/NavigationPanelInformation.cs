/*
 * Holds a navigation panel's orientation, how many pages stay in focus and which navigations are
 * allowed, with their XML names.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;

namespace F2ExtensionGenerator.Base.Specification
{
	public class NavigationPanelInformation
	{
		public const string OrientationXmlName = "Orientation";
		public const string PagesInFocusXmlName = "PagesInFocus";
		public const string NavigationsAllowedName = "NavigationsAllowed";

		public OrientationType Orientation { get; set; }

		public int PagesInFocus { get; set; }

		public NavigationsAllowedType NavigationsAllowed { get; set; }
	}
}
