/*
 * Node of a unit tree, where each unit can hold child units and show its email beside its name.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
	public class DisplayUnit
	{
        public int DocId { get; set; }

        public int? ParentDocId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// With Name "Sales" and Email "s@x" this gives "Sales (s@x)"; a null or empty Email gives
        /// just "Sales".
        /// </summary>
        public string DisplayTitle => !string.IsNullOrEmpty(Email)? $"{Name} ({Email})" : Name;

        public List<DisplayUnit> Children { get; set; }

		public DisplayUnit() { }

		/// <summary>
		/// Only this constructor starts Children as an empty list; the parameterless one leaves it
		/// null.
		/// </summary>
		public DisplayUnit(int docId, int? parentDocId, string name, string email)
		{
			DocId = docId;
			ParentDocId = parentDocId;
			Name = name;
			Email = email;
			Children = new List<DisplayUnit>();
		}
	}
}
