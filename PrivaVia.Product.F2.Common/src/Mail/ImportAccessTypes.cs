namespace PrivaVia.Product.F2.Common.Mail
{
	/// <summary>
	/// Contains all the possible access types when importing a mail from mail box.
	/// </summary>
	public enum ImportAccessTypes
	{
		/// <summary>
		/// The value 0 defers to the mailbox default.
		/// </summary>
		UseDefaultForMailbox = 0,

		Involved,

		Unit,

		All
	}
}
