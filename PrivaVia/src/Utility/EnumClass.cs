/*
 * Abstract enum-like base whose ToString returns the subclass's EnumToString text, while value
 * storage and equality come from EnumBaseClass.
 */
namespace PrivaVia.Utility {
	public abstract class EnumClass : EnumBaseClass {
		protected EnumClass() {

		}
		protected EnumClass(int? value)
			: base(value) {

		}

		public override string ToString() {
			return EnumToString();
		}

		public abstract string EnumToString();
	}
}
