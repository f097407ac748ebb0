namespace PrivaVia.Product.F2.Common.EnumType
{
	/// <summary>
	/// Declares all the possible LiteEnumType types.
	/// </summary>
	public enum EnumTypes
	{
		/// <summary>
		/// A system LiteEnumType type.
		/// This type is created by system and cannot be deleted.
		/// Only names and short names can be changed on type of this type.
		/// </summary>
		System = 0,

		/// <summary>
		/// Type that is created by users, and all properties on this type can be changed.
		/// </summary>
		UserDefined = 1
	}
}
