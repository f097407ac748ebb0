/*
 * Related case row: the other case's id, number and title, the relation type, the originating case
 * id and four boolean Has flags.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.RelatedCase
{
	public class RelatedCaseDTO : ICaseType
	{
		public long Id { get; set; }
		public long CaseId { get; set; }
		public string CaseNumber { get; set;}
		public string CaseTitle { get; set;}
		public RelationType Relation { get; set; }
		public long OriginCaseId { get; set; }
		public bool HasBOM { get; set; }
		public bool HasMeeting { get; set; }
		public bool HasF2Manager { get; set; }
		public bool HasTaskGuide { get; set; }

		/// <summary>
		/// Values follow declaration order, Parent 0, Duplicated 1, Related 2, Child 3, so
		/// reordering members changes any stored numeric values.
		/// </summary>
		[TypeConverter(typeof(EnumLocalizer))]
		public enum RelationType
		{
			Parent,
			Duplicated,
			Related,
			Child
		}
	}
}
